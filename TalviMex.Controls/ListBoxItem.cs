using System;

using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// Represents list box item.
	/// </summary>
	public class ListBoxItem : IComparable<ListBoxItem>, IEquatable<ListBoxItem>
	{
		/// <summary>
		/// Name of list box item.
		/// </summary>
		public string Name;

		/// <summary>
		/// Text of list box item.
		/// </summary>
		public string Text
		{
			get
			{
				// Appends the argument count in parentheses when DrawChildCount is set; e.g. "(2)"
				// for two arguments.
				return TermsConverter.DecodeText(Name) + (DrawChildCount ? " (" + ArgsCount.ToString() + ")" : string.Empty);
			}
		}

		/// <summary>
		/// Title of list box item (optional).
		/// </summary>
		public string Title;
		/// <summary>
		/// Argument count of list box item function.
		/// </summary>
		public int ArgsCount;
		/// <summary>
		/// Description of list box item (optional).
		/// </summary>
		public string Description;
		/// <summary>
		/// Example informaion of list box item (optional).
		/// </summary>
		public int ExampleIndex;

		public bool DrawChildCount;

		/// <summary>
		/// Creates new item.
		/// </summary>
		/// <param name="name">Name of item.</param>
		/// <param name="title">Title for item.</param>
		/// <param name="description">Description for item.</param>
		/// <param name="childCount">Child count of item if any.</param>
		/// <param name="exampleIndex">Example of use index for item.</param>
		public ListBoxItem(string name, string title, string description, int childCount, int exampleIndex)
		{
			Name = name;
			Title = title;
			Description = description;
			ArgsCount = childCount;
			ExampleIndex = exampleIndex;
		}

		/// <summary>
		/// Returns text value of item.
		/// </summary>
		/// <returns>Text of item.</returns>
		public override string ToString()
		{
			if (!string.IsNullOrEmpty(Title))
			{
				return Title;
			}
			else
			{
				return Text;
			}
		}

		#region IComparable<ListBoxItem> Members

		int System.IComparable<ListBoxItem>.CompareTo(ListBoxItem obj)
		{
			// Orders by name using culture-sensitive comparison, then by argument count, so
			// overloads sort together.
			int result = string.Compare(Name, obj.Name);
			if (result == 0)
			{
				return ArgsCount - obj.ArgsCount;
			}
			return result;
		}

		#endregion IComparable<ListBoxItem> Members

		#region IEquatable<ListBoxItem> Members

		/// <summary>
		/// Equality uses only name and argument count; Title and Description are ignored.
		/// </summary>
		bool System.IEquatable<ListBoxItem>.Equals(ListBoxItem obj)
		{
			return (Name == obj.Name && ArgsCount == obj.ArgsCount);
		}
		#endregion IEquatable<ListBoxItem> Members
	}
}
