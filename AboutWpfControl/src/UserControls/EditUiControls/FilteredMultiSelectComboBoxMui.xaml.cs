/*
 * A WPF drop-down for picking several keyed items from a filterable check-box list, whose item
 * state lives in a VMFilteredCombo that the constructor creates and sets as gridBase's
 * DataContext. Setting ItemsSource rebuilds the view model's nodes, and SelectedItems maps between
 * those nodes and ItemsSource entries by matching node titles to keys. Opening the popup moves
 * native keyboard focus into it. Checking the toggle records its screen position and limits the
 * view model's width to the room left in the main window, using the width and element last
 * reported by the drop-down's SizeChanged handler.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace AboutWpfControl.UserControls.EditUiControls
{
public  partial class FilteredMultiSelectComboBoxMui
{
/// <summary>
/// Screen X of the toggle's top-left corner, saved when it is checked and used by Resize to work
/// out the remaining width.
/// </summary>
private double TogglePointToScreenXPrevios = 0;
/// <summary>
/// Drop-down element from the last SizeChanged; while it is null, Resize skips resetting widths.
/// </summary>
private FrameworkElement GridPopup = null;

public event EventHandler ItemSelectionChanged;

private void OnItemSelectionChanged()
{
    this.ItemSelectionChanged?.Invoke(this, EventArgs.Empty);
}

public static readonly DependencyProperty CheckMenuProperty = DependencyProperty.Register("CheckMenu", typeof(ContextMenu), typeof(FilteredMultiSelectComboBoxMui));
public ContextMenu CheckMenu
{
    get => (ContextMenu)this.GetValue(CheckMenuProperty);
    set => this.SetValue(CheckMenuProperty, value);
}

/// <summary>
/// CheckMenu is read when ItemsSource changes, so a menu assigned afterwards is not passed on by
/// that callback.
/// </summary>
public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
    "ItemsSource",
    typeof(System.Collections.Generic.Dictionary<string, object>),
    typeof(FilteredMultiSelectComboBoxMui),
    new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

public System.Collections.Generic.Dictionary<string, object> ItemsSource
{
    get => (System.Collections.Generic.Dictionary<string, object>)this.GetValue(ItemsSourceProperty);
    set => this.SetValue(ItemsSourceProperty, value);
}

public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
    "SelectedItems",
    typeof(System.Collections.Generic.Dictionary<string, object>),
    typeof(FilteredMultiSelectComboBoxMui),
    new FrameworkPropertyMetadata(null, OnSelectedItemsChanged));

/// <summary>
/// These accessors never read or write the stored dependency value; they work directly on the view
/// model's nodes.
/// </summary>
public System.Collections.Generic.Dictionary<string, object> SelectedItems
{
    get
    {
        if (this.ItemsSource == null)
            return null;

        // The query runs lazily, so Count and the query below each enumerate the nodes again.
        var selectedItems = this.ViewModel.Items.Where(w => w.IsSelected);
        if (selectedItems.Count() <= 0)
            return new System.Collections.Generic.Dictionary<string, object>();

        // Selected nodes whose titles are not keys are dropped: nodes A and B selected with
        // ItemsSource {A:1, C:3} give {A:1}. Two selected nodes with the same title make
        // ToDictionary throw.
        return selectedItems.Where(w => this.ItemsSource.ContainsKey(w.Title))
                            .ToDictionary(key => key.Title, val => this.ItemsSource[val.Title]);       
    }
    set
    {
        if (this.ViewModel == null || this.ViewModel.Items == null)
            return;

        foreach (var item in this.ViewModel.Items)
        {
            // A null value makes Any throw before any node is changed.
            if (value.Any(a => a.Key == item.Title))
                item.IsSelected = true;
            else
                item.IsSelected = false;
        }
        // Failures while refreshing the summary text are ignored, so the new check states remain.
        try
        {
            this.ViewModel.UpdateSelectedNodeText();
        }
        catch { }

    }
}

public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
    "Text",
    typeof(string),
    typeof(FilteredMultiSelectComboBoxMui),
    new UIPropertyMetadata(string.Empty));

public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register(
    "DefaultText",
    typeof(string),
    typeof(FilteredMultiSelectComboBoxMui),
    new UIPropertyMetadata(string.Empty));

public VMFilteredCombo ViewModel
{
    get
    {
        return this.gridBase.DataContext as VMFilteredCombo;
    }
}

[DllImport("User32.dll")]
public static extern IntPtr SetFocus(IntPtr hWnd);

public FilteredMultiSelectComboBoxMui()
{
    this.InitializeComponent();
    gridBase.DataContext = new VMFilteredCombo();

}

/// <summary>
/// Relies on a fixed popup layout (Border, Grid, inner Grid whose second child is the text box); a
/// different layout makes these casts throw. The handle belongs to the popup's window, since WPF
/// elements have no window handle of their own.
/// </summary>
private IntPtr GetHwnd(Popup popup)
{
    var border = popup.Child as Border;
    var grid = border.Child as Grid;
    var textbox = ((grid.Children[0] as Grid).Children[1]);
    HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(textbox);
    return hwndSource.Handle;
}

private void Popup_Opened(object sender, EventArgs e)
{
    var popup = sender as Popup;
    IntPtr textBoxHandle = this.GetHwnd(popup);
    // Native focus is needed because the popup has its own window, separate from the main window.
    SetFocus(textBoxHandle);
}

public void CheckAllFilteredNodes()
{
    if (this.ViewModel == null || this.ViewModel.ViewSource == null)
        return;
    // Walking the view instead of Items means only nodes passing the current filter change.
    foreach (CheckBoxNode checkNode in this.ViewModel.ViewSource.View)
        checkNode.IsSelected = true;
}

public void UncheckAllFilteredNodes()
{
    if (this.ViewModel == null || this.ViewModel.ViewSource == null)
        return;
    foreach (CheckBoxNode checkNode in this.ViewModel.ViewSource.View)
        checkNode.IsSelected = false;
}

public void ReverseAllFilteredNodes()
{
    if (this.ViewModel == null || this.ViewModel.ViewSource == null)
        return;
    foreach (CheckBoxNode checkNode in this.ViewModel.ViewSource.View)
        checkNode.IsSelected = !checkNode.IsSelected;
}

private static void OnItemsSourceChanged(
DependencyObject d,
DependencyPropertyChangedEventArgs e)
{
    var otherControl = (FilteredMultiSelectComboBoxMui)d;
    var viewModel = otherControl.ViewModel;
    if(viewModel == null)
        return;

    viewModel.SetCheckBoxNode(e.NewValue as System.Collections.Generic.Dictionary<string, object>, otherControl.CheckMenu);
}

private static void OnSelectedItemsChanged(
    DependencyObject d, 
    DependencyPropertyChangedEventArgs e)
{
    var otherControl = (FilteredMultiSelectComboBoxMui)d;
    var viewModel = otherControl.ViewModel;
    if (viewModel == null)
        return;

    // The view model gets the dictionary rebuilt from its own nodes, not e.NewValue.
    viewModel.Update(otherControl.SelectedItems);
}

private void CheckBox_Click(object sender, RoutedEventArgs e)
{
    var vm = this.ViewModel;
    if (vm == null)
        return;

    vm.UpdateSelectedNodeText();
}

private void TextBox_GotMouseCapture(object sender, MouseEventArgs e)
{
    var textBox = (TextBox)sender;
    textBox.Focus();
    // NaN returns the text box to automatic width.
    textBox.Width = double.NaN;

    e.Handled = true;
}

private void TextBox_KeyDown(object sender, KeyEventArgs e)
{
    // Marking Return handled keeps the key from reaching any further handlers.
    if (e.Key == Key.Return)
        e.Handled = true;
}

private void ToggleButton_Checked(object sender, RoutedEventArgs e)
{
    FrameworkElement frameworkElement = sender as FrameworkElement;
    if (frameworkElement == null)
        return;

    this.TogglePointToScreenXPrevios = frameworkElement.PointToScreen(new Point()).X;
    this.Resize();
}

private void Resize()
{
    if (Application.Current == null || Application.Current.MainWindow == null)
        return;
    var win = Application.Current.MainWindow;
    var winActualWidth = win.ActualWidth;
    var viewModel = ViewModel;

    // Clearing the widths and running layout now lets the drop-down take its natural width before
    // the limit is worked out.
    if (GridPopup != null)
    {
        GridPopup.Width = double.NaN;
        viewModel.Width = double.NaN;
        viewModel.MaxWidth = double.NaN;

        this.UpdateLayout();
        GridPopup.UpdateLayout();
    }

    // Example: window left edge at 100, toggle at 400, window width 1000 gives |100 − 400| + 100 =
    // 400, so the maximum width is 600.
    var togglePointToScreenX = Math.Abs((win.PointToScreen(new Point()).X) - TogglePointToScreenXPrevios) + 100;
    var maxTextBoxWith = winActualWidth - togglePointToScreenX;

    // With no measured width, or one over the limit, the limit is used; otherwise the measured
    // width is fixed as both width and maximum.
    if (double.IsNaN(viewModel.ActualWidth) || viewModel.ActualWidth == 0 || viewModel.ActualWidth > maxTextBoxWith)
    {
        viewModel.Width = maxTextBoxWith;
        viewModel.MaxWidth = maxTextBoxWith;
    }
    else
    {
        viewModel.Width = viewModel.ActualWidth;
        viewModel.MaxWidth = viewModel.ActualWidth;
    }
    viewModel.MinWidth = this.MinWidth;
}

private void DropDown_SizeChanged(object sender, SizeChangedEventArgs e)
{
    var frameworkElement = sender as  FrameworkElement;
    if(frameworkElement == null)
        return;

    // This feeds the width that Resize checks against the limit.
    this.ViewModel.ActualWidth = frameworkElement.ActualWidth;
    this.GridPopup = frameworkElement;
}
}
}
