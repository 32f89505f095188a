/*
 * Lets a StackPanel act as a Prism region: CreateRegion returns an AllActiveRegion, which keeps
 * every added view active, and Adapt copies each view added to the region into the panel's
 * children.
 */
namespace PriviRel.Region;

using System;

using Prism.Regions;

/// <summary>
/// 自定义StackPanel适配器
/// </summary>
public class StackPanelRegionAdapter : RegionAdapterBase<System.Windows.Controls.StackPanel>
{
    public StackPanelRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
    {
    }

    protected override void Adapt(IRegion region, System.Windows.Controls.StackPanel regionTarget)
    {
        region.Views.CollectionChanged += (s, e) =>
        {
            // Only Add actions are handled, so views removed from the region stay in the panel.
            // Each element is followed by a Rectangle with 5-unit top and bottom margins that acts
            // as a spacer.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (System.Windows.FrameworkElement element in e.NewItems)
                {
                    regionTarget.Children.Add(element);
                    regionTarget.Children.Add(new System.Windows.Shapes.Rectangle()
                    {
                        Margin = new System.Windows.Thickness(0, 5, 0, 5)
                    });
                }
            }
        };
    }

    protected override IRegion CreateRegion()
    {
        return new AllActiveRegion();
    }
}
