using System;
using System.Collections.Generic;
using System.Windows;

namespace AboutWpfControl
{
    /// <summary>
    /// AND条件の検索。
    /// </summary>
    public class AndMatchUIElementRule : IMatchUIElementRule
    {
        /// <summary>
        /// The sequence is kept as given and enumerated again on every Match, so later changes to
        /// it are seen.
        /// </summary>
        private readonly IEnumerable<IMatchUIElementRule> _subRules;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="subRules">サブルール。</param>
        public AndMatchUIElementRule(IEnumerable<IMatchUIElementRule> subRules)
        {
            _subRules = subRules;
        }

        /// <summary>
        /// 要素のマッチング。
        /// </summary>
        /// <param name="element">UI要素。</param>
        public bool Match(DependencyObject element)
        {
            // An empty rule list matches every element, since nothing can fail.
            foreach (var subRule in _subRules)
            {
                // Evaluation stops at the first failing rule, so later rules are not called for
                // that element.
                if (!subRule.Match(element))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// OR条件の検索。
    /// </summary>
    public class OrMatchUIElementRule : IMatchUIElementRule
    {
        private readonly IEnumerable<IMatchUIElementRule> _subRules;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="subRules">サブルール。</param>
        public OrMatchUIElementRule(IEnumerable<IMatchUIElementRule> subRules)
        {
            _subRules = subRules;
        }

        /// <summary>
        /// 要素のマッチング。
        /// </summary>
        /// <param name="element">UI要素。</param>
        public bool Match(DependencyObject element)
        {
            // An empty rule list matches no element, since nothing can succeed.
            foreach (var subRule in _subRules)
            {
                if (subRule.Match(element))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// NOT条件の検索。
    /// </summary>
    public class NotMatchUIElementRule : IMatchUIElementRule
    {
        private readonly IMatchUIElementRule _subRule;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="subRule">サブルール。</param>
        public NotMatchUIElementRule(IMatchUIElementRule subRule)
        {
            _subRule = subRule;
        }

        /// <summary>
        /// 要素のマッチング。
        /// </summary>
        /// <param name="element">UI要素。</param>
        public bool Match(DependencyObject element)
        {
            return !_subRule.Match(element);
        }
    }

    /// <summary>
    /// 名前の検索。
    /// </summary>
    public class NameMatchUIElementRule : IMatchUIElementRule
    {
        /// <summary>
        /// 対象のUI要素名。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 文字列比較の方法。
        /// </summary>
        public StringComparison StringComparison { get; private set; }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="name">対象のUI要素名。</param>
        public NameMatchUIElementRule(string name)
            : this(name, StringComparison.Ordinal)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="name">対象のUI要素名。</param>
        /// <param name="comparison">文字列比較の方法。</param>
        public NameMatchUIElementRule(string name, StringComparison comparison)
        {
            Name = name;
            StringComparison = comparison;
        }

        /// <summary>
        /// UI要素の名前判定。
        /// </summary>
        /// <param name="element">UI要素。</param>
        public bool Match(DependencyObject element)
        {
            // Only FrameworkElement has a Name, so other visual objects such as content elements
            // never match.
            var dest = element as FrameworkElement;
            if (dest == null)
                return false;

            // Ordinal comparison is the default; a null Name matches only an element whose Name is
            // null.
            return (string.Compare(Name, dest.Name, StringComparison) == 0);
        }
    }

    /// <summary>
    /// データ型の検索。
    /// </summary>
    public class TypeMatchUIElementRule : IMatchUIElementRule
    {
        /// <summary>
        /// 対象のデータ型。
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// サブクラスマッチングを許可するかどうか。
        /// </summary>
        public bool IncludeSubclasses { get; private set; }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="type">対象のデータ型。</param>
        public TypeMatchUIElementRule(Type type)
            : this(type, false)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="type">対象のデータ型。</param>
        /// <param name="includeSubclasses">サブクラスマッチングを許可するかどうか。</param>
        public TypeMatchUIElementRule(Type type, bool includeSubclasses)
        {
            Type = type;
            IncludeSubclasses = includeSubclasses;
        }

        /// <summary>
        /// UI要素のデータ型判定。
        /// </summary>
        /// <param name="element">UI要素。</param>
        public bool Match(DependencyObject element)
        {
            // The element's runtime type is compared, not the declared type.
            var type = element.GetType();

            // IsSubclassOf excludes the type itself and interfaces, so the equality check below is
            // still needed and an interface never matches.
            if (IncludeSubclasses && type.IsSubclassOf(Type))
                return true;

            return (Type == type);
        }
    }
}
