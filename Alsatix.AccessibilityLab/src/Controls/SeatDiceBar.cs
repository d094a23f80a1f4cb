namespace Alsatix.AccessibilityLab.Controls;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using Alsatix.AccessibilityLab.Services;

/// <summary>
/// A seat chip paired with a dice tray and an optional caption under the dice. By default the chip
/// fills the left column and the tray sits on the right at its own size.
/// <see cref="ApplyBoardLayout(double, bool)"/> re-arranges the bar for a board width: the tray goes
/// beside the chip, or the two stack in one column below <see cref="StackedBelow"/>.
/// <see cref="ResetLayout"/> restores the default row. A roll button can be laid over the dice
/// (<see cref="AddRollButton"/>).
/// </summary>
internal sealed class SeatDiceBar : Grid
{
	/// <summary>Board widths below this stack the chip and the tray in one column.</summary>
	public const double StackedBelow = 265;

	/// <summary>Name lines of the chip in the default row and in the stacked layout.</summary>
	public const int RowNameLines = 2;

	/// <summary>Name lines of the chip when it sits beside the tray.</summary>
	public const int BesideNameLines = 3;

	private const double ChipChrome = 82;
	private const double BarChrome = 20;
	private readonly Grid _tray;
	private readonly double _trayWidth;
	private readonly double _trayHeight;
	private Button? _roll;

	public TableSeatChip Chip { get; }
	public DecorativeGraphicsView Dice { get; }
	public Label Caption { get; }

	public SeatDiceBar(Color accent, PlayerDiceDrawable drawable, double trayWidth = 120, double trayHeight = 48)
	{
		_trayWidth = trayWidth;
		_trayHeight = trayHeight;
		ColumnSpacing = 10;
		Margin = new Thickness(10, 3);
		ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
		ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

		Chip = new TableSeatChip(accent, inline: true)
		{
			VerticalOptions = LayoutOptions.Center,
			NameLines = RowNameLines
		};
		LiveLanguage.BindFlowDirection(Chip);
		Add(Chip);

		Dice = new DecorativeGraphicsView { Drawable = drawable };
		DiceTrayArt.Size(Dice, trayWidth, trayHeight);

		Caption = GameStyle.Label(string.Empty, 13, GameStyle.OnFelt, bold: true);
		Caption.HorizontalTextAlignment = TextAlignment.Center;
		Caption.IsVisible = false;
		AutomationProperties.SetIsInAccessibleTree(Caption, false);

		var unit = new Grid { RowSpacing = 0, VerticalOptions = LayoutOptions.Center };
		unit.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
		unit.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
		_tray = unit;
		unit.Add(Dice);
		unit.Add(Caption, 0, 1);

		this.Add(unit, 1, 0);
	}

	/// <summary>
	/// Adds an invisible, non-interactive copy of <see cref="Caption"/> for each text in the caption
	/// row, so the tray keeps the width of the widest caption it may show.
	/// </summary>
	public void ReserveCaptionWidths(params string[] texts)
	{
		foreach (string text in texts)
		{
			var l = GameStyle.Label(text, Caption.FontSize, GameStyle.OnFelt, bold: true);
			l.Opacity = 0;
			l.InputTransparent = true;
			AutomationProperties.SetIsInAccessibleTree(l, false);
			_tray.Add(l, 0, 1);
		}
	}

	/// <summary>Tray width beside the chip for a board width, kept between 92 and 106.</summary>
	public static double TrayWidth(double boardWidth) =>
		Math.Clamp(boardWidth - BarChrome - ChipChrome - 70 - 10, 92, 106);

	/// <summary>
	/// Lays the bar out for <paramref name="boardWidth"/>. Below <see cref="StackedBelow"/> chip and
	/// tray share one column, the chip on top when a caption is shown; otherwise the tray sits left
	/// of the chip.
	/// </summary>
	public void ApplyBoardLayout(double boardWidth, bool showCaption)
	{
		bool stacked = boardWidth < StackedBelow;

		FlowDirection = FlowDirection.LeftToRight;
		ColumnSpacing = 8;
		RowSpacing = stacked ? 4 : 0;
		Margin = new Thickness(6, 3);

		ColumnDefinitions[0].Width = stacked ? GridLength.Star : GridLength.Auto;
		ColumnDefinitions[1].Width = stacked ? GridLength.Auto : GridLength.Star;
		RowDefinitions.Clear();
		if (stacked)
		{
			RowDefinitions.Add(new RowDefinition(GridLength.Auto));
			RowDefinitions.Add(new RowDefinition(GridLength.Auto));
		}

		Grid.SetColumn(_tray, 0);
		Grid.SetRow(_tray, stacked && showCaption ? 1 : 0);
		_tray.HorizontalOptions = LayoutOptions.Start;

		Grid.SetColumn(Chip, stacked ? 0 : 1);
		Grid.SetRow(Chip, !stacked || showCaption ? 0 : 1);
		Chip.NameLines = stacked ? RowNameLines : BesideNameLines;

		if (stacked)
		{
			SizeTray(Math.Min(boardWidth - 12 - 10, 160), 40);
		}
		else
		{
			SizeTray(TrayWidth(boardWidth), 58);
		}
	}

	public void ResetLayout()
	{
		ClearValue(FlowDirectionProperty);
		ColumnSpacing = 10;
		RowSpacing = 0;
		Margin = new Thickness(10, 3);

		ColumnDefinitions[0].Width = GridLength.Star;
		ColumnDefinitions[1].Width = GridLength.Auto;
		RowDefinitions.Clear();

		Grid.SetColumn(_tray, 1);
		Grid.SetRow(_tray, 0);
		_tray.HorizontalOptions = LayoutOptions.Fill;

		Grid.SetColumn(Chip, 0);
		Grid.SetRow(Chip, 0);
		Chip.NameLines = RowNameLines;

		SizeTray(_trayWidth, _trayHeight);
	}

	private void SizeTray(double w, double height)
	{
		DiceTrayArt.Size(Dice, w, height);
		if (_roll is { } r)
		{
			r.WidthRequest = Dice.WidthRequest;
			r.HeightRequest = Dice.HeightRequest;
		}
	}

	/// <summary>
	/// Lays <paramref name="roll"/> over the dice as a transparent, borderless button of the dice's
	/// size that keeps that size when the tray is resized.
	/// </summary>
	public void AddRollButton(Button roll)
	{
		_roll = roll;
		roll.Text = string.Empty;
		roll.Padding = new Thickness(0);
		roll.BorderWidth = 0;
		roll.MinimumWidthRequest = 0;
		roll.MinimumHeightRequest = 0;
		roll.BackgroundColor = Colors.Transparent;
		roll.BorderColor = Colors.Transparent;
		roll.WidthRequest = Dice.WidthRequest;
		roll.HeightRequest = Dice.HeightRequest;

		var states = new VisualStateGroup { Name = ada.ctq.aa() };
		foreach (string name in new[] { ada.ctq.aB(), ada.ctq.ab(), ada.ctq.aC(), ada.ctq.DU(), ada.ctq.ac() })
		{
			states.States.Add(new VisualState { Name = name });
		}
		VisualStateManager.SetVisualStateGroups(roll, new VisualStateGroupList { states });

		_tray.Add(roll);
	}
}
