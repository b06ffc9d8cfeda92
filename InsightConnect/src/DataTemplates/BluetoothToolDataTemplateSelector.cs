/*
 * Chooses RecentlyUsedTemplate for a BluetoothTool whose LastUsed is not its default value. A tool
 * whose LastUsed is still the default gets AvailableToolTemplate, and so does any other item.
 */
using InsightConnect.Models.Database;

namespace InsightConnect.DataTemplates;

public class BluetoothToolDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate? RecentlyUsedTemplate { get; set; }

    public DataTemplate? AvailableToolTemplate { get; set; }

    protected override DataTemplate? OnSelectTemplate(object item, BindableObject container)
    {
        if (item is not BluetoothTool bluetoothTool)
        {
            return AvailableToolTemplate;
        }

        return bluetoothTool.LastUsed == default
            ? AvailableToolTemplate
            : RecentlyUsedTemplate;
    }
}
