/*
 * Splash window that stays open for five seconds. A dispatcher timer fires once, allows closing
 * and closes the window, and the Closing handler cancels any earlier close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : Window
    {
        /// <summary>
        /// Stays false until the timer ticks, so Window_Closing refuses every close attempt before
        /// then.
        /// </summary>
        private bool CanClose = false;

        public Splash()
        {
            InitializeComponent();

            DispatcherTimer t = new DispatcherTimer();
            t.Tick += new EventHandler(T_Tick);

            t.Interval = new TimeSpan(0, 0, 5);
            t.Start();
        }

        private void T_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            // The flag must be set before Close, or the Closing handler would cancel it.
            this.CanClose = true;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !this.CanClose;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
