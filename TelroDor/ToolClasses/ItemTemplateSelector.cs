/*
 * Chooses the display template for each list item. A Solution gets one of two named resources,
 * picked by whether it is installed on the server. Any other item, or null, gets null.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace TelroDor.ToolClasses
{
    public class ItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            DataTemplate dt = null;
            ContentPresenter cp = container as ContentPresenter;


            if (item != null && item is Solution)
            {
                
                Solution solution = item as Solution;
                bool installed = solution.IsInstalledOnServer;

                // FindResource searches upward from the presenter and throws when the key is
                // missing.
                if (!installed)
                    dt = cp.FindResource("cellTemplateIsNotInstalled") as DataTemplate;
                else
                    dt = cp.FindResource("cellTemplateIsInstalled") as DataTemplate;

                return dt;
            }
            // Returning null selects no template for non-Solution items.
            return null;
        }
    }
}
