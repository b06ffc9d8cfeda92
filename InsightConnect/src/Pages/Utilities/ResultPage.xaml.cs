/*
 * Lays out result cards for each tool kind through local helpers. At places a view in a grid cell,
 * and BoundLabel and TranslatedLabel fill it with bound or translated text. FindResource throws
 * KeyNotFoundException when neither the page nor the application holds a key.
 */
#pragma warning disable
using System.Linq;
using CommunityToolkit.Maui.Behaviors;
using InsightConnect.Converters;
using InsightConnect.Localization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace InsightConnect.Pages.Utilities
{
	public partial class ResultPage : global::InsightConnect.Pages.BasePage
	{
		/// <summary>
		/// InitializeComponent assigns each of these images once and registers it by name in the
		/// page's name scope.
		/// </summary>
		private Image targetImage, targetHighLimitImage, targetLowLimitImage, nonTargetHighLimitImage, nonTargetLowLimitImage;

		/// <summary>
		/// Builds the result page in code: three tool layouts (Qx, RTS, Clutch) are stored as
		/// resources and swapped into one ContentView by data triggers on the view model's
		/// visibility flags.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull("targetHighLimitImage")]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull("targetImage")]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull("targetLowLimitImage")]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull("nonTargetHighLimitImage")]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull("nonTargetLowLimitImage")]
		private void InitializeComponent()
		{
			var nameScope = global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
			global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);

			object FindResource(string key)
			{
				if (Resources.TryGetValue(key, out var value))
					return value;
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
					return value;
				throw new global::System.Collections.Generic.KeyNotFoundException($"Resource '{key}' not found.");
			}

			BindingBase Translate(string key) =>
				((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);

			T At<T>(T view, int row, int column, int rowSpan = 1, int columnSpan = 1) where T : BindableObject
			{
				Grid.SetRow(view, row);
				Grid.SetColumn(view, column);
				Grid.SetRowSpan(view, rowSpan);
				Grid.SetColumnSpan(view, columnSpan);
				return view;
			}

			ColumnDefinitionCollection Columns(params GridLength[] widths) =>
				new ColumnDefinitionCollection(widths.Select(width => new ColumnDefinition(width)).ToArray());

			RowDefinitionCollection Rows(params GridLength[] heights) =>
				new RowDefinitionCollection(heights.Select(height => new RowDefinition(height)).ToArray());

			void Register(string name, Element element)
			{
				nameScope.RegisterName(name, element);
				if (element.StyleId == null)
					element.StyleId = name;
			}

			SetValue(global::InsightConnect.Services.ViewModelLocator.BindingContextProperty, typeof(global::InsightConnect.ViewModels.Utilities.ResultPageViewModel));
			SetBinding(Page.TitleProperty, Translate("ResultPage_Title"));

			var hexToBrushConverter = new HexToBrushConverter();
			var stringHexToColorConverter = new StringHexToColorConverter();
			var eorStatusColorConverter = new EorStatusColorConverter();
			var eorStatusIconConverter = new EorStatusIconConverter();
			Resources["HexToBrushConverter"] = hexToBrushConverter;
			Resources["StringHexToColorConverter"] = stringHexToColorConverter;
			Resources["EorStatusColorConverter"] = eorStatusColorConverter;
			Resources["EorStatusIconConverter"] = eorStatusIconConverter;

			var headerHighlightView = new Style(typeof(View));
			headerHighlightView.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("Black") });
			headerHighlightView.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });
			headerHighlightView.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(-10, 0, -10, 0) });
			Resources["HeaderHighlightView"] = headerHighlightView;

			var cardLayout = new Style(typeof(Grid));
			cardLayout.Setters.Add(new Setter { Property = Microsoft.Maui.Controls.Layout.PaddingProperty, Value = new Thickness(10, 0, 10, 10) });
			cardLayout.Setters.Add(new Setter { Property = Grid.RowSpacingProperty, Value = 10d });
			cardLayout.Setters.Add(new Setter { Property = Grid.ColumnSpacingProperty, Value = 10d });
			Resources["CardLayout"] = cardLayout;

			var imageStyle = new Style(typeof(Image));
			imageStyle.Setters.Add(new Setter { Property = Image.AspectProperty, Value = Aspect.Center });
			Resources.Add(imageStyle);

			var labelStyle = new Style(typeof(Label)) { BasedOn = (Style)FindResource("TitleLabelStyle") };
			labelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "RobotoBold" });
			labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = FindResource("FontSize24") });
			Resources.Add(labelStyle);

			var invertedBoolConverter = (IValueConverter)FindResource("InvertedBoolConverter");

			ContentView Header(int columnSpan) => At(new ContentView { Style = headerHighlightView }, 0, 0, columnSpan: columnSpan);

			Grid CardGrid(ColumnDefinitionCollection columns, RowDefinitionCollection rows) =>
				new Grid { ColumnDefinitions = columns, RowDefinitions = rows, Style = cardLayout };

			Label BoundLabel(string path, int row, int column, bool alignEnd = true, int rowSpan = 1, int columnSpan = 1)
			{
				var label = At(new Label(), row, column, rowSpan, columnSpan);
				label.SetBinding(Label.TextProperty, new Binding(path));
				if (alignEnd)
					label.HorizontalOptions = LayoutOptions.End;
				return label;
			}

			Label TranslatedLabel(string key, int row, int column, int columnSpan = 1)
			{
				var label = At(new Label(), row, column, columnSpan: columnSpan);
				label.SetBinding(Label.TextProperty, Translate(key));
				return label;
			}

			Image TintedImage(string file, int row)
			{
				var image = At(new Image { HeightRequest = 24, WidthRequest = 24, Source = ImageSource.FromFile(file) }, row, 2);
				var tint = new IconTintColorBehavior();
				tint.SetValue(IconTintColorBehavior.TintColorProperty, FindResource("Separator"));
				tint.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: image));
				image.Behaviors.Add(tint);
				return image;
			}

			Image StatusIcon(string path, int row, int rowSpan)
			{
				var icon = At(new Image { HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(10, 0, 0, 0) }, row, 0, rowSpan);
				icon.SetBinding(Image.SourceProperty, new Binding(path, converter: eorStatusIconConverter));
				return icon;
			}

			Span BoundSpan(BindingBase binding)
			{
				var span = new Span();
				span.SetBinding(Span.TextProperty, binding);
				return span;
			}

			// Qx view
			var qxView = new VerticalStackLayout { Spacing = 10 };

			var qxStatusBorder = new Border();
			qxStatusBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Eor", converter: eorStatusColorConverter));
			var qxStatusGrid = CardGrid(Columns(GridLength.Star, GridLength.Star), Rows(new GridLength(50), GridLength.Star, GridLength.Star));
			qxStatusGrid.Children.Add(Header(2));
			qxStatusGrid.Children.Add(TranslatedLabel("ResultPage_Cycle_Status", 0, 0));
			qxStatusGrid.Children.Add(BoundLabel("CycleStatus", 0, 1));
			qxStatusGrid.Children.Add(StatusIcon("Eor", 1, 2));
			qxStatusGrid.Children.Add(BoundLabel("BatchStatus", 1, 1));
			qxStatusGrid.Children.Add(BoundLabel("Step", 2, 1));
			qxStatusBorder.Content = qxStatusGrid;
			qxView.Children.Add(qxStatusBorder);

			var targetBorder = new Border();
			targetBorder.SetBinding(VisualElement.BackgroundProperty, new Binding("TargetCardColor", converter: hexToBrushConverter));
			var targetGrid = CardGrid(
				Columns(new GridLength(6, GridUnitType.Star), new GridLength(3, GridUnitType.Star), GridLength.Auto),
				Rows(new GridLength(50), GridLength.Star, GridLength.Star, GridLength.Star));
			targetGrid.Children.Add(Header(3));
			targetGrid.Children.Add(BoundLabel("TargetTitle", 0, 0, alignEnd: false));
			targetGrid.Children.Add(BoundLabel("TargetStatus", 0, 1, columnSpan: 2));
			var finalTargetValue = BoundLabel("FinalTargetValue", 1, 0, alignEnd: false, rowSpan: 3);
			finalTargetValue.HorizontalOptions = LayoutOptions.Start;
			finalTargetValue.VerticalOptions = LayoutOptions.Fill;
			finalTargetValue.FontSize = 72;
			targetGrid.Children.Add(finalTargetValue);
			var targetHighValue = BoundLabel("TargetHighValue", 1, 1);
			targetHighValue.SetBinding(Label.TextColorProperty, new Binding("TargetHighColor", converter: stringHexToColorConverter));
			targetGrid.Children.Add(targetHighValue);
			targetHighLimitImage = TintedImage("high_limit.png", 1);
			Register("targetHighLimitImage", targetHighLimitImage);
			targetGrid.Children.Add(targetHighLimitImage);
			var targetValue = BoundLabel("TargetValue", 2, 1);
			targetValue.SetValue(Label.TextColorProperty, FindResource("Separator"));
			targetGrid.Children.Add(targetValue);
			targetImage = TintedImage("target.png", 2);
			Register("targetImage", targetImage);
			targetGrid.Children.Add(targetImage);
			var targetLowValue = BoundLabel("TargetLowValue", 3, 1);
			targetLowValue.SetBinding(Label.TextColorProperty, new Binding("TargetLowColor", converter: stringHexToColorConverter));
			targetGrid.Children.Add(targetLowValue);
			targetLowLimitImage = TintedImage("low_limit.png", 3);
			Register("targetLowLimitImage", targetLowLimitImage);
			targetGrid.Children.Add(targetLowLimitImage);
			targetBorder.Content = targetGrid;
			qxView.Children.Add(targetBorder);

			var nonTargetBorder = new Border();
			nonTargetBorder.SetBinding(VisualElement.BackgroundProperty, new Binding("NonTargetCardColor", converter: hexToBrushConverter));
			var nonTargetGrid = CardGrid(
				Columns(new GridLength(6, GridUnitType.Star), new GridLength(3, GridUnitType.Star), GridLength.Auto),
				Rows(new GridLength(50), GridLength.Star, GridLength.Star, GridLength.Star));
			nonTargetGrid.Children.Add(Header(3));
			nonTargetGrid.Children.Add(BoundLabel("NonTargetTitle", 0, 0, alignEnd: false));
			nonTargetGrid.Children.Add(BoundLabel("NonTargetStatus", 0, 1, columnSpan: 2));
			var finalNonTargetValue = BoundLabel("FinalNonTargetValue", 1, 0, alignEnd: false, rowSpan: 3);
			finalNonTargetValue.HorizontalOptions = LayoutOptions.Start;
			finalNonTargetValue.VerticalOptions = LayoutOptions.Fill;
			finalNonTargetValue.FontSize = 72;
			nonTargetGrid.Children.Add(finalNonTargetValue);
			var nonTargetHighValue = BoundLabel("NonTargetHighValue", 1, 1);
			nonTargetHighValue.SetBinding(Label.TextColorProperty, new Binding("NonTargetHighColor", converter: stringHexToColorConverter));
			nonTargetGrid.Children.Add(nonTargetHighValue);
			nonTargetHighLimitImage = TintedImage("high_limit.png", 1);
			Register("nonTargetHighLimitImage", nonTargetHighLimitImage);
			nonTargetGrid.Children.Add(nonTargetHighLimitImage);
			var nonTargetLowValue = BoundLabel("NonTargetLowValue", 3, 1);
			nonTargetLowValue.SetBinding(Label.TextColorProperty, new Binding("NonTargetLowColor", converter: stringHexToColorConverter));
			nonTargetGrid.Children.Add(nonTargetLowValue);
			nonTargetLowLimitImage = TintedImage("low_limit.png", 3);
			Register("nonTargetLowLimitImage", nonTargetLowLimitImage);
			nonTargetGrid.Children.Add(nonTargetLowLimitImage);
			nonTargetBorder.Content = nonTargetGrid;
			qxView.Children.Add(nonTargetBorder);

			var qxFaultBorder = new Border();
			qxFaultBorder.SetValue(VisualElement.BackgroundColorProperty, FindResource("Primary"));
			qxFaultBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("Eor.IsPassCycle", converter: invertedBoolConverter));
			var qxFaultGrid = CardGrid(
				Columns(new GridLength(4, GridUnitType.Star), new GridLength(6, GridUnitType.Star)),
				Rows(new GridLength(50), GridLength.Star, GridLength.Star, GridLength.Star));
			qxFaultGrid.Children.Add(Header(2));
			qxFaultGrid.Children.Add(TranslatedLabel("ResultPage_Fault_Code", 0, 0, columnSpan: 2));
			qxFaultGrid.Children.Add(BoundLabel("Fault1", 1, 0, columnSpan: 2));
			qxFaultGrid.Children.Add(BoundLabel("Fault2", 2, 0, columnSpan: 2));
			qxFaultGrid.Children.Add(BoundLabel("Fault3", 3, 0, columnSpan: 2));
			qxFaultBorder.Content = qxFaultGrid;
			qxView.Children.Add(qxFaultBorder);

			Resources["QxView"] = qxView;

			// RTS view
			var rtsView = new VerticalStackLayout();

			var rtsCycleView = new VerticalStackLayout { Spacing = 10 };
			rtsCycleView.SetBinding(VisualElement.IsVisibleProperty, new Binding("RtsEor.IsFullPower", converter: invertedBoolConverter));

			var rtsStatusBorder = new Border { VerticalOptions = LayoutOptions.Start };
			rtsStatusBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("RtsEor", converter: eorStatusColorConverter));
			var rtsStatusGrid = CardGrid(Columns(GridLength.Star, GridLength.Star), Rows(new GridLength(50), GridLength.Star, GridLength.Star, GridLength.Star));
			rtsStatusGrid.Children.Add(Header(2));
			var rtsStatusTitle = TranslatedLabel("ResultPage_Cycle_Status", 0, 0);
			rtsStatusTitle.SetValue(Label.FontSizeProperty, FindResource("FontSize18"));
			rtsStatusGrid.Children.Add(rtsStatusTitle);
			var rtsCycleStatus = BoundLabel("CycleStatus", 0, 1);
			rtsCycleStatus.SetValue(Label.FontSizeProperty, FindResource("FontSize18"));
			rtsStatusGrid.Children.Add(rtsCycleStatus);
			rtsStatusGrid.Children.Add(StatusIcon("RtsEor", 1, 3));
			var levels = new FormattedString();
			levels.Spans.Add(new Span { Text = "T" });
			levels.Spans.Add(BoundSpan(new Binding("RtsEor.TorqueLevel")));
			levels.Spans.Add(new Span { Text = " - " });
			levels.Spans.Add(new Span { Text = "L" });
			levels.Spans.Add(BoundSpan(new Binding("RtsEor.FlushLevel")));
			rtsStatusGrid.Children.Add(At(new Label { HorizontalOptions = LayoutOptions.End, FormattedText = levels }, 1, 1));
			var rtsPset = new FormattedString();
			rtsPset.Spans.Add(BoundSpan(Translate("Common_Pset")));
			rtsPset.Spans.Add(BoundSpan(new Binding("RtsEor.PsetNumber")));
			var rtsPsetLabel = At(new Label { HorizontalOptions = LayoutOptions.End, FormattedText = rtsPset }, 2, 1);
			rtsPsetLabel.SetValue(Label.FontSizeProperty, FindResource("FontSize20"));
			rtsStatusGrid.Children.Add(rtsPsetLabel);
			rtsStatusGrid.Children.Add(BoundLabel("BatchStatus", 3, 1));
			rtsStatusBorder.Content = rtsStatusGrid;
			rtsCycleView.Children.Add(rtsStatusBorder);

			var rtsFaultBorder = new Border();
			rtsFaultBorder.SetValue(VisualElement.BackgroundColorProperty, FindResource("Primary"));
			rtsFaultBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("RtsEor.IsPassCycle", converter: invertedBoolConverter));
			var rtsFaultGrid = CardGrid(Columns(GridLength.Star), Rows(new GridLength(50), new GridLength(100)));
			rtsFaultGrid.Children.Add(Header(1));
			var rtsFaultTitle = TranslatedLabel("ResultPage_Fault_Code", 0, 0);
			rtsFaultTitle.SetValue(Label.FontSizeProperty, FindResource("FontSize18"));
			rtsFaultTitle.HorizontalOptions = LayoutOptions.Start;
			rtsFaultGrid.Children.Add(rtsFaultTitle);
			var rtsFault = BoundLabel("Fault1", 1, 0);
			rtsFault.SetValue(Label.FontSizeProperty, FindResource("FontSize20"));
			rtsFaultGrid.Children.Add(rtsFault);
			rtsFaultBorder.Content = rtsFaultGrid;
			rtsCycleView.Children.Add(rtsFaultBorder);

			rtsView.Children.Add(rtsCycleView);

			var fullPowerBorder = new Border { VerticalOptions = LayoutOptions.Start };
			fullPowerBorder.SetValue(VisualElement.BackgroundColorProperty, FindResource("Neutral"));
			fullPowerBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("RtsEor.IsFullPower"));
			var fullPowerGrid = CardGrid(Columns(GridLength.Star, GridLength.Star), Rows(new GridLength(50), new GridLength(150)));
			fullPowerGrid.Children.Add(Header(2));
			var fullPowerTitle = TranslatedLabel("ResultPage_Cycle_Status", 0, 0);
			fullPowerTitle.SetValue(Label.FontSizeProperty, FindResource("FontSize18"));
			fullPowerGrid.Children.Add(fullPowerTitle);
			fullPowerGrid.Children.Add(At(new Image
			{
				Source = ImageSource.FromFile("infinity.png"),
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(10, 0, 0, 0)
			}, 1, 0));
			var fullPowerPset = new FormattedString();
			fullPowerPset.Spans.Add(BoundSpan(Translate("Common_Pset")));
			fullPowerPset.Spans.Add(BoundSpan(new Binding("RtsEor.PsetNumber")));
			var fullPowerPsetLabel = At(new Label { HorizontalOptions = LayoutOptions.Center, FormattedText = fullPowerPset }, 1, 1);
			fullPowerPsetLabel.SetValue(Label.FontSizeProperty, FindResource("FontSize24"));
			fullPowerGrid.Children.Add(fullPowerPsetLabel);
			fullPowerBorder.Content = fullPowerGrid;
			rtsView.Children.Add(fullPowerBorder);

			Resources["RtsView"] = rtsView;

			// Clutch view
			var clutchView = new VerticalStackLayout();

			var clutchBorder = new Border { VerticalOptions = LayoutOptions.Start };
			clutchBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ClutchEor", converter: eorStatusColorConverter));
			var clutchGrid = CardGrid(Columns(GridLength.Star, GridLength.Star), Rows(new GridLength(50), new GridLength(80)));
			clutchGrid.Children.Add(Header(2));
			var clutchTitle = TranslatedLabel("ResultPage_Cycle_Status", 0, 0);
			clutchTitle.SetValue(Label.FontSizeProperty, FindResource("FontSize18"));
			clutchGrid.Children.Add(clutchTitle);
			var clutchCycleStatus = BoundLabel("CycleStatus", 0, 1);
			clutchCycleStatus.SetValue(Label.FontSizeProperty, FindResource("FontSize18"));
			clutchGrid.Children.Add(clutchCycleStatus);
			clutchGrid.Children.Add(StatusIcon("ClutchEor", 1, 1));
			clutchBorder.Content = clutchGrid;
			clutchView.Children.Add(clutchBorder);

			Resources["ClutchView"] = clutchView;

			DataTrigger ContentTrigger(string path, View content)
			{
				var trigger = new DataTrigger(typeof(ContentView)) { Binding = new Binding(path), Value = "True" };
				trigger.Setters.Add(new Setter { Property = ContentView.ContentProperty, Value = content });
				return trigger;
			}

			var resultView = new ContentView();
			resultView.Triggers.Add(ContentTrigger("IsQxViewVisible", qxView));
			resultView.Triggers.Add(ContentTrigger("IsRtsViewVisible", rtsView));
			resultView.Triggers.Add(ContentTrigger("IsClutchViewVisible", clutchView));

			var scrollView = new ScrollView { Content = resultView };
			scrollView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsViewVisible"));

			Content = scrollView;
		}
	}
}
#pragma warning restore
