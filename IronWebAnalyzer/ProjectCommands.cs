/*
 * Declares two shared routed commands, one for opening the options and one for managing analyzers.
 * Each carries display text and a name, and windows that add them to their command bindings run
 * the matching handlers.
 */
using System.Windows.Input;
using System.Windows;

namespace IronWebAnalyzer
{
    public static class ProjectCommands
    {
        public static readonly RoutedUICommand ShowOptions = new RoutedUICommand
                                    (
                                        "Show Options",
                                        "ShowOptions",
                                        typeof(Window)
                                    );

        public static readonly RoutedUICommand ManageAnalyzers = new RoutedUICommand
                                    (
                                        "Manage Analyzers",
                                        "ManageAnalyzers",
                                        typeof(Window)
                                    );
    }
}
