/*
 * Holds the routed UI commands for the URL list's context menu as static fields shared by the
 * windows that bind them. Each command carries display text for menu items and a name, and the
 * name does not always match the field: Redownload is named AddToQueue and GotoURL's name contains
 * a space. Every command is registered with Window as its owner type.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;

namespace IronWebAnalyzer
{
    public class URLCommands
    {
        #region Context Menu Commans

        /// <summary>
        /// The display text and the name are the same string here.
        /// </summary>
        public static readonly RoutedUICommand Properties = new RoutedUICommand
                                    (
                                        "Properties",
                                        "Properties",
                                        typeof(Window)
                                    );

        /// <summary>
        /// Its display text marks it as the single-URL delete, in contrast to ClearURLs below,
        /// which carries the all-URLs text.
        /// </summary>
        public static readonly RoutedUICommand Delete = new RoutedUICommand
                                    (
                                        "Delete URL",
                                        "DeleteURL",
                                        typeof(Window)
                                    );

        public static readonly RoutedUICommand ClearURLs = new RoutedUICommand
                                    (
                                        "Delete All URL",
                                        "DeleteAllURL",
                                        typeof(Window)
                                    );

        /// <summary>
        /// ShowMessages, RemoveFilter and FilterByURL form a group whose display text refers to
        /// messages and their filter; the filtering itself happens in whichever handlers bind them.
        /// </summary>
        public static readonly RoutedUICommand ShowMessages = new RoutedUICommand
                                    (
                                        "Show messages of URL",
                                        "ShowMessages",
                                        typeof(Window)
                                    );

        public static readonly RoutedUICommand RemoveFilter = new RoutedUICommand
                                    (
                                        "Remove Message Filter",
                                        "RemoveFilter",
                                        typeof(Window)
                                    );

        /// <summary>
        /// The field name and the command name differ: code refers to the field, while AddToQueue
        /// is the name the command reports.
        /// </summary>
        public static readonly RoutedUICommand Redownload = new RoutedUICommand
                                    (
                                        "Add URL to download Queue",
                                        "AddToQueue",
                                        typeof(Window)
                                    );

        public static readonly RoutedUICommand GetParentURLs = new RoutedUICommand
                                    (
                                        "Get Parent URLs",
                                        "ParentURL",
                                        typeof(Window)
                                    );

        public static readonly RoutedUICommand FilterByURL = new RoutedUICommand
                                    (
                                        "Filter Messages",
                                        "FilterMessages",
                                        typeof(Window)
                                    );


        /// <summary>
        /// The display text describes a clipboard copy, but the copying is done by whichever
        /// handler binds the command, not by the command itself.
        /// </summary>
        public static readonly RoutedUICommand CopyURL = new RoutedUICommand
                                    (
                                       "Copy URL to clipboard",
                                        "CopyURL",
                                        typeof(Window)
                                    );


        /// <summary>
        /// Its name "Open URL" contains a space, unlike every other command name in this class.
        /// </summary>
        public static readonly RoutedUICommand GotoURL = new RoutedUICommand
                                    (
                                       "Open URL by browser",
                                        "Open URL",
                                        typeof(Window)
                                    );
    	
	    #endregion
    }
}
