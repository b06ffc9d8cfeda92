/*
 * A CollectionView subclass whose setup is declared in its paired XAML markup.
 */
using InsightConnect.Converters;
using InsightConnect.Localization;
using InsightConnect.ViewModels.Revolution;
using CommunityToolkit.Maui.Behaviors;

namespace InsightConnect.Views.Revolution.Pset;

public partial class MorePsetView : CollectionView
{
	public MorePsetView()
	{
		// Applies the XAML-declared settings; must run first in the constructor.
		InitializeComponent();
	}
}
