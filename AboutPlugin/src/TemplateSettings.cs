/*
 * Holds a merging template as plain data: TemplateSettings owns a list of MergingBlock, each with
 * BlockItem entries and an optional UserListSetting, and the copy constructor builds new block
 * objects so a copy's blocks can be changed without touching the source.
 */
using System;
using System.Collections.Generic;

namespace AboutPlugin
{
	/// <summary>
	/// A *.merging template: blocks of items edited in the settings tool.
	/// </summary>
	public class TemplateSettings
	{
		public string Title;
		public string Comment;
		public bool HideTab;
		public MergingEditorType Type;
		public List<MergingBlock> Blocks = new List<MergingBlock>();

		/// <summary>
		/// XmlSerializer needs a parameterless constructor, so with the copy constructor declared,
		/// removing this one would break deserialization.
		/// </summary>
		public TemplateSettings()
		{
		}

		/// <summary>
		/// A deep copy of the blocks, so that the copy's blocks can be renamed.
		/// </summary>
		public TemplateSettings(TemplateSettings src)
		{
			Title = src.Title;
			Comment = src.Comment;
			HideTab = src.HideTab;
			Type = src.Type;
			foreach (var b in src.Blocks)
			{
				// Only the item list is new: the copy holds the source's own BlockItem objects, so
				// editing an item changes both, while UserList gets its own object.
				Blocks.Add(new MergingBlock
				{
					Name = b.Name, Comment = b.Comment, HideTab = b.HideTab, ImageName = b.ImageName, Max = b.Max,
					ItemList = b.ItemList == null ? null : new List<BlockItem>(b.ItemList),
					UserList = b.UserList == null ? null : new UserListSetting { Path = b.UserList.Path, Charset = b.UserList.Charset, Delimit = b.UserList.Delimit },
				});
			}
		}
	}

	public enum MergingEditorType
	{
		TabItem,
		Mapping,
	}

	public class MergingBlock
	{
		public string Name;
		public string Comment;
		public bool HideTab;
		public string ImageName;
		public int Max;
		/// <summary>
		/// Starts empty, but the copy constructor keeps a source's null ItemList as null.
		/// </summary>
		public List<BlockItem> ItemList = new List<BlockItem>();
		public UserListSetting UserList;
	}

	public class UserListSetting
	{
		public string Path;
		public string Charset;
		public string Delimit;
	}

	public class BlockItem
	{
		public string Field;
		public string Text;
		public string Comment;
		public string DefaultValue;
		public string FieldValue;
		public bool IsMandatory;
		public BlockItemType ItemType;
		public int AdjustNumberForView;
		public List<string> SelectionItems;
		public List<BlockItemValueTextPair> SelectionValueTextItems;
	}

	public enum BlockItemType
	{
		TEXT_BOX,
		PASSWORD_BOX,
		SELECT,
		COMBO_BOX,
	}

	public class BlockItemValueTextPair
	{
		public string Value { get; set; }
		public string Text { get; set; }
	}
}
