/*
 * Shows card owners from an observable collection. Each SetItems call replaces the list and marks
 * one owner as selected: the owner whose Code matches the config's User, or else the first owner.
 * It then tries to scroll that owner into view and raises ItemSelectionChanged. SelectedItem reads
 * back the selected owner, and CheckBox_Checked also raises the event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RenroVan.ViewModel;
using AboutWpfControl;

namespace RenroVan.UserControls
{
    /// <summary>
    /// CardOwnerListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CardOwnerListControl
    {
        private readonly ObservableCollection<CardOwnerViewModel> _items = new ObservableCollection<CardOwnerViewModel>();

        private IMatchUIElementRule _itemsMatchRule;

        public CardOwnerListControl()
        {
            InitializeComponent();

            // ScrollToSelectedOwner uses this rule to find the WrapPanel that holds the item
            // containers.
            _itemsMatchRule = new TypeMatchUIElementRule(typeof(WrapPanel));

            // Binding to the collection itself lets Clear and SetItems change the shown items in
            // place.
            itemsControl.DataContext = _items;
        }

        public event EventHandler ItemSelectionChanged;

        public void Clear()
        {
            _items.Clear();
        }

        public CardOwnerViewModel SetItems(IEnumerable<CardOwnerViewModel> owners, BcOutsideConfig outsideConfig)
        {
            _items.Clear();

            foreach (var owner in owners)
            {
                _items.Add(owner);
            }

            // Deselects every owner first, so only the owner picked below is selected, even if the
            // passed objects arrived with IsSelected already true.
            foreach (var item in _items)
            {
                item.IsSelected = false;
            }

            bool hasToScroll = false;
            CardOwnerViewModel selected = GetSelectedOwner(_items, outsideConfig, ref hasToScroll);
            if (null != selected)
                selected.IsSelected = true;

            ScrollToSelectedOwner();
            OnItemSelectionChanged();

            return selected;
        }

        private void ScrollToSelectedOwner()
        {
            // If no WrapPanel is found under itemsControl, nothing is scrolled. Otherwise every
            // container whose owner is selected is brought into view.
            var panel = UIChildFinder.FindDescendant(itemsControl, _itemsMatchRule) as WrapPanel;
            if (null != panel)
            {
                foreach (ContentPresenter presenter in panel.Children)
                {
                    var item = presenter.DataContext as CardOwnerViewModel;
                    if (null != item && item.IsSelected)
                    {
                        presenter.BringIntoView();
                    }
                }
            }
        }

        /// <summary>
        /// Prefers the owner whose Code equals outsideConfig.User and then sets hasToScroll.
        /// Otherwise it takes the first owner, or null for an empty list. For example, with codes
        /// A, B and C, User B picks B, while User Z picks A with hasToScroll left false.
        /// </summary>
        private static CardOwnerViewModel GetSelectedOwner(IEnumerable<CardOwnerViewModel> owners, BcOutsideConfig outsideConfig, ref bool hasToScroll)
        {
            CardOwnerViewModel owner = owners.FirstOrDefault(o => o.Code == outsideConfig.User);
            if (null == owner)
            {
                owner = owners.FirstOrDefault();
            }
            else
            {
                hasToScroll = true;
            }

            return owner;
        }

        /// <summary>
        /// Returns the first owner marked as selected, or null when none is.
        /// </summary>
        public CardOwnerViewModel SelectedItem
        {
            get
            {
                return _items.FirstOrDefault(c => c.IsSelected);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            OnItemSelectionChanged();
        }

        private void OnItemSelectionChanged()
        {
            if (null != ItemSelectionChanged)
                ItemSelectionChanged(this, EventArgs.Empty);
        }
    }
}
