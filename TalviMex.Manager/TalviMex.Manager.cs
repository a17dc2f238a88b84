/*
 * Defines two data holders: a key-press options object exposing a Handled flag and a read-only key
 * character, and an assembly descriptor. The descriptor is filled either from explicit values or
 * from an assembly's title, description, company and GUID attributes. It can then test whether a
 * requested version is covered, and it orders instances by GUID.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace TalviMex.Manager
{
		public class KeyPressEventOptions
		{
			private char keyChar;

			public bool Handled { get; set; }

			public char KeyChar
			{
				get
				{
					return this.keyChar;
				}
			}
		}
		public struct AssemblyInfo : IComparable<AssemblyInfo>
		{
			public static AssemblyInfo Empty;

			private string title;

			private string prettyTitle;

			private string description;

			private string author;

			private Version version;

			private Guid publicGuid;

			private string tag;

			public string Title
			{
				get
				{
					return this.title;
				}
				private set
				{
					this.title = value;
				}
			}

			public string PrettyTitle
			{
				get
				{
					return this.prettyTitle;
				}
				set
				{
					this.prettyTitle = value;
				}
			}

			private string Description
			{
				set
				{
					this.description = value;
				}
			}

			public string Author
			{
				get
				{
					return this.author;
				}
				private set
				{
					this.author = value;
				}
			}

			public Version Version
			{
				get
				{
					return this.version;
				}
				private set
				{
					this.version = value;
				}
			}

			public Guid PublicGuid
			{
				get
				{
					return this.publicGuid;
				}
				private set
				{
					this.publicGuid = value;
				}
			}

			/// <summary>
			/// Shorter form that passes empty strings for description and author.
			/// </summary>
			public AssemblyInfo(string title, Version version, Guid publicGuid) : this(title, string.Empty, string.Empty, version, publicGuid)
			{
			}

			public AssemblyInfo(string title, string description, string author, Version version, Guid publicGuid)
			{
				// A struct constructor must assign every field before calling property setters, so
				// the whole value is reset first.
				this = default(AssemblyInfo);
				this.Title = title;
				this.PrettyTitle = title;
				this.Description = description;
				this.Author = author;
				this.Version = version;
				this.PublicGuid = publicGuid;
			}

			public AssemblyInfo(Assembly a)
			{
				this = default(AssemblyInfo);
				// Only the first attribute of each kind is used, without inheritance; any
				// attribute that is absent leaves its field at its default, so Title and Author
				// can stay null.
				object[] customAttributes = a.GetCustomAttributes(typeof(GuidAttribute), false);
				if (customAttributes.Length > 0)
				{
					this.PublicGuid = new Guid(((GuidAttribute)customAttributes[0]).Value);
				}
				customAttributes = a.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				if (customAttributes.Length > 0)
				{
					this.Title = ((AssemblyTitleAttribute)customAttributes[0]).Title;
				}
				customAttributes = a.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				if (customAttributes.Length > 0)
				{
					this.Description = ((AssemblyDescriptionAttribute)customAttributes[0]).Description;
				}
				customAttributes = a.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
				if (customAttributes.Length > 0)
				{
					this.Author = ((AssemblyCompanyAttribute)customAttributes[0]).Company;
				}
				// PrettyTitle starts as a copy of Title, null included, and can be overwritten
				// later through its public setter.
				this.PrettyTitle = this.Title;
				this.Version = a.GetName().Version;
			}

			/// <summary>
			/// Returns false when the checked version is newer than this one by major, by minor
			/// within the same major, or by build within the same major and minor. Revision is
			/// never compared.
			/// </summary>
			public bool IsSupportedVersion(Version checking)
			{
				if (checking.Major > this.Version.Major)
				{
					return false;
				}
				if (checking.Major == this.Version.Major)
				{
					if (checking.Minor > this.Version.Minor)
					{
						return false;
					}
					// The build is only compared when this build is positive. For example, with
					// 2.3.5, checking 2.3.7 returns false; with 2.3.0, checking 2.3.9 returns
					// true.
					if (checking.Minor == this.Version.Minor && this.Version.Build > 0 && checking.Build > this.Version.Build)
					{
						return false;
					}
				}
				return true;
			}

			public override string ToString()
			{
				return this.Title + " " + this.Version + " {" + this.PublicGuid.ToString() + "}";
			}

			/// <summary>
			/// Ordering uses the GUID alone, so two instances with the same GUID but different
			/// versions compare as equal.
			/// </summary>
			public int CompareTo(AssemblyInfo other)
			{
				return this.PublicGuid.CompareTo(other.PublicGuid);
			}
		}
}
