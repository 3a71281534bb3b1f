/*
 * Picks a DataTemplate for an item by its runtime type from an ordered list of DataTemplateHolder
 * entries that XAML fills as the selector's content. Each holder names a type and matches items
 * that implement it (for interfaces), derive from it (when IncludeSubclasses is set) or are
 * exactly that type. The first holder in list order that matches wins, and a non-null item with no
 * match throws.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using Microsoft.VisualBasic;
using System.Windows.Markup;
using AboutAggregator;
using AboutPlugin;
using AboutWpf;
using AboutWpfLibrary;
using AboutContainer;
using AboutUtil;

namespace AboutWpfControl
{
    /// <summary>
    /// DataTemplateを保持するクラス。
    /// </summary>
    [ContentProperty("DataTemplate")]
    public class DataTemplateHolder
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public DataTemplateHolder()
        {
            // Subclass matching is on by default, so a holder for a base class also covers derived
            // classes unless it is turned off.
            IncludeSubclasses = true;
        }

        /// <summary>
        /// 対象のデータ型。
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// サブクラスを含めるかどうか。
        /// </summary>
        public bool IncludeSubclasses { get; set; }

        /// <summary>
        /// データテンプレート。
        /// </summary>
        public DataTemplate DataTemplate { get; set; }
    }

    /// <summary>
    /// データ型からDataTemplateを返すタイプのDataTemplateSelector。
    /// </summary>
    [ContentProperty("Templates")]
    public class DataTypeDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public DataTypeDataTemplateSelector()
        {
            // Created up front so XAML content can add holders; the private setter keeps the list
            // from being replaced.
            Templates = new List<DataTemplateHolder>();
        }

        /// <summary>
        /// DataTemplate一覧を取得する。
        /// </summary>
        public List<DataTemplateHolder> Templates { get; private set; }

        /// <summary>
        /// DataTemplateを選択する。
        /// </summary>
        /// <param name="item">アイテム。</param>
        /// <param name="container">コンテナ。</param>
        /// <returns>選択された DataTemplate。</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item has no type to match, so the base selector decides.
            if (item == null)
                return base.SelectTemplate(item, container);

            var itemType = item.GetType();
            // List order matters: a base-class holder placed before a derived-class holder also
            // catches the derived items.
            var holder = Templates.FirstOrDefault(delegate(DataTemplateHolder i)
            {
                // IsSubclassOf returns false for interfaces, so interface holders are matched
                // against the item's implemented interfaces instead, and IncludeSubclasses has no
                // effect for them.
                if (i.DataType.IsInterface)
                {
                    return itemType.GetInterfaces().Any(t => t == i.DataType);
                }
                else
                {
                    // IsSubclassOf excludes the type itself, which is why the exact-type
                    // comparison follows.
                    if (i.IncludeSubclasses && itemType.IsSubclassOf(i.DataType))
                        return true;
                    return i.DataType == itemType;
                }
            });

            // An unmatched type is reported as an error instead of falling back to the base
            // selector.
            if (holder == null)
                throw new KeyNotFoundException(string.Format("Data type \"{0}\" is not found.", itemType.FullName));

            return holder.DataTemplate;
        }
    }
}
