/*
 * Picks ComputerTemplate for computer threat items and FileTemplate for the other IThreatInfoItem
 * entries. It returns null for anything else.
 */
using System.Windows;
using System.Windows.Controls;
using FAT.Application.Models;

namespace FAT.Application.TemplateSelectors
{
    public class ComputerFileTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FileTemplate { get; set; }

        public DataTemplate ComputerTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is IThreatInfoItem threatInfoItem)
            {
                if (threatInfoItem.IsComputer)
                {
                    return ComputerTemplate;
                }
                return FileTemplate;
            }
            return null;
        }
    }
}
