/*
 * View model for the filtered check-box list, plus a helper that turns PropertyChanged into an
 * observable. Items is always the Source of ViewSource, and ViewSource_Filter accepts the nodes
 * whose Title matches Filter under FilterRule. Changes to Filter are throttled by 200 ms before
 * the view refreshes on the dispatcher, so fast typing causes one refresh rather than one per key.
 * SetCheckBoxNode rebuilds nodes from dictionary keys, Update checks nodes by key, and
 * UpdateSelectedNodeText writes the checked titles into Text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AboutWpf.Utilities;
using AboutWpfLibrary;

namespace AboutWpfControl.UserControls {
    public static class RxExtensions {
        /// <summary>
        /// Adapts the two-argument handler to one that forwards only the event args; subscribing
        /// attaches the handler and disposing detaches it.
        /// </summary>
        public static IObservable<PropertyChangedEventArgs> PropertyChangedAsObservable(this INotifyPropertyChanged source)
            => Observable.FromEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                h => (sender, e) => h(e),
                h => source.PropertyChanged += h,
                h => source.PropertyChanged -= h);
    }

    /// <summary>マルチセレクト用項目</summary>
    public class VMFilteredCombo : ViewModelBase {
        /// <summary>
        /// NaN until Resize assigns a width.
        /// </summary>
        private double m_width = double.NaN;
        /// <summary>
        /// NaN until DropDown_SizeChanged reports a width; Resize treats NaN or 0 as unknown.
        /// </summary>
        private double m_actualWidth = double.NaN;
        public VMFilteredCombo() {
            // ViewSource has to exist before Items is assigned, because the Items setter writes
            // ViewSource.Source.
            ViewSource = new CollectionViewSource();
            var items = new ObservableCollection<CheckBoxNode>();
            Items = items;
            FilterRule = new HLCExtractionFilterRule();
            ViewSource.Source= Items;
            ViewSource.Filter += ViewSource_Filter;
            // Throttle emits only after 200 ms without another Filter change, and
            // ObserveOnDispatcher brings the refresh back to the dispatcher of the constructing
            // thread, as the view requires.
            this.PropertyChangedAsObservable()
                .Where(e => e.PropertyName == nameof(Filter))
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOnDispatcher()
                .Subscribe(_ => {
                    ViewSource.View.Refresh();
                });
        }


        /// <summary>
        /// An empty filter accepts every item; an item that is not a node is always rejected.
        /// </summary>
        private void ViewSource_Filter(object sender, FilterEventArgs e) {
            if (string.IsNullOrEmpty(Filter)) {
                e.Accepted = true;
                return;
            }

            var node = e.Item as CheckBoxNode;
            if (node == null) {
                e.Accepted = false;
                return;
            }

            var target = node.Title;
            var filter = Filter;
            // Both sides are lowercased, so "ABC" matches filter "abc" when case is ignored.
            if (FilterRule.IgnoreCase) {
                target = target.ToLower();
                filter = Filter.ToLower();
            }

            e.Accepted = target.IsMatchedAlertRuleParticularly(filter, FilterRule.MatchType);
        }

        public HLCExtractionFilterRule FilterRule { get; set; }

        private ObservableCollection<CheckBoxNode> m_items;

        public ObservableCollection<CheckBoxNode> Items {
            get => m_items;
            set {
                m_items = value;

                // Reassigning Source makes the view rebuild over the new collection, so the filter
                // applies to the new nodes too.
                ViewSource.Source = m_items;
                RaisePropertyChanged(nameof(Items));
            }
        }

        private double m_maxWidth;

        public double MaxWidth {
            get => m_maxWidth;
            set {
                m_maxWidth = value;
                RaisePropertyChanged(nameof(MaxWidth));
            }
        }

        private double m_minWidth;

        public double MinWidth {
            get => m_minWidth;
            set {
                m_minWidth = value;
                RaisePropertyChanged(nameof(MinWidth));
            }
        }


        public double Width {
            get => m_width;
            set {
                m_width = value;
                RaisePropertyChanged(nameof(Width));
            }
        }

        public double ActualWidth {
            get => m_actualWidth;
            set {
                m_actualWidth = value;
                RaisePropertyChanged(nameof(ActualWidth));
            }
        }

        private string m_text;
        public string Text {
            get => m_text;
            set {
                m_text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        private string m_filter;
        public string Filter {
            get => m_filter;
            set {
                m_filter = value;
                // IsFilter follows Filter, so bindings can tell whether any filter text is
                // present.
                IsFilter = !string.IsNullOrEmpty(value);
                RaisePropertyChanged(nameof(Filter));
            }
        }

        private bool m_isFilter;
        public bool IsFilter {
            get => m_isFilter;
            set {
                m_isFilter = value;
                RaisePropertyChanged(nameof(IsFilter));
            }
        }

        public CollectionViewSource ViewSource { get; private set; }

        /// <summary>
        /// Only the dictionary keys become node titles; the values stay in the control's
        /// ItemsSource. A null dictionary keeps the existing nodes.
        /// </summary>
        public void SetCheckBoxNode(Dictionary<string, object> dict, ContextMenu cMenu) {
            if (dict == null) {
                return;
            }

            Items = new ObservableCollection<CheckBoxNode>(dict.Select((sel) => new CheckBoxNode(sel.Key, cMenu)));
        }

        /// <summary>
        /// A null dictionary unchecks every node; otherwise a node is checked exactly when its
        /// title is a key.
        /// </summary>
        public void Update(Dictionary<string, object> dict) {
            foreach (var node in Items) {
                var isCheck = false;
                if (dict != null) {
                    isCheck = dict.Any((s) => s.Key == node.Title);
                }

                node.IsSelected = isCheck;
            }

            UpdateSelectedNodeText();
        }

        public void UpdateSelectedNodeText() {
            Text = GetSelectedNodeText();
        }

        /// <summary>
        /// Example: checked "a" and "b" give "a,b", only "a" gives "a", and none gives an empty
        /// string.
        /// </summary>
        private string GetSelectedNodeText() {
            if (Items == null) {
                return string.Empty;
            }

            var query = Items.Where(w => w.IsSelected);
            if (query.Count() <= 0) {
                return string.Empty;
            }

            if (query.Count() == 1) {
                return query.First().Title;
            }

            return string.Join(",", query.Select((s) => s.Title).ToArray());
        }
    }
}
