using System;
using System.Collections.Generic;
using System.Drawing;
using TalviMex.Drawing;
using TalviMex.Manager;


namespace TalviMex.Controls
{
    /// <summary>
    /// Delivers information of the button being processed.
    /// </summary>
    public class MenuButtonArgs
    {
        /// <summary>
        /// The <see cref="Worksheet" /> on which the action will be applied.
        /// </summary>
        private readonly Worksheet sheet;

        /// <summary>
        /// Assigns the name of the dialog.
        /// </summary>
        private string dialogPath;

        /// <summary>
        /// Sets the result code of the dialog.
        /// </summary>
        private string content;

        /// <summary>
        /// Retrieves the Worksheet on which the actions should be applied on.
        /// </summary>
        /// <value>The worksheet.</value>
        public Worksheet Worksheet
        {
            get { return sheet; }
        }

        /// <summary>
        /// Retrieves the session profile which is associated with the worksheet.
        /// </summary>
        /// <value>The session profile.</value>
        public SessionProfile SessionProfile
        {
            // This dereferences the worksheet given to the constructor, so it throws if that
            // worksheet was null.
            get { return sheet.SessionProfile; }
        }

        /// <summary>
        /// Sets or retrieves the region on which the actions should be applied on.
        /// </summary>
        /// <value>The current region, or <c>null</c> if no region is selected.</value>
        public RegionBase CurrentRegion
        {
            get
            {
                // Both null and an empty array count as no selection; only the first region is
                // exposed here.
                if (CurrentRegions != null && CurrentRegions.Length > 0)
                    return CurrentRegions[0];
                return null;
            }
            set
            {
                // Setting null clears the whole selection; any other value replaces it with a
                // one-element array.
                if (value == null)
                    CurrentRegions = null;
                else
                    CurrentRegions = new RegionBase[] { value };
            }
        }

        /// <summary>
        /// Gets or sets the regions onto which the actions will be applied.
        /// </summary>
        /// <value>The current regions or <c>null</c> if no region is selected.</value>
        public RegionBase[] CurrentRegions
        {
            get; set;
        }

        /// <summary>
        /// Retrieves the name of the dialog.
        /// </summary>
        /// <value>The name of the dialog.</value>
        public string DialogPath
        {
            get { return dialogPath; }
        }

        /// <summary>
        /// Retrieves the textual result of the dialog, as defined in the dialog's file.
        /// </summary>
        /// <value>The content.</value>
        public string Content
        {
            get { return content; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Button action should be cancelled.
        /// </summary>
        /// <value><see langword="true"/> if the action should be cancelled; otherwise, <see langword="false"/>.</value>
        public bool Cancel
        {
            get;
            set;
        }
        /// <summary>
        /// DialogPath and Content are never assigned in this class, so they stay null.
        /// </summary>
        public MenuButtonArgs(Worksheet sheet)
        {
            this.sheet = sheet;
        }
    }

    /// <summary>
    /// Represents a MenuButton.
    /// </summary>
    public class MenuButton
    {
        private string text;
        private string name;
        private int index;
        private MenuButtonBehavior behavior;
        private MenuButtonLocation location;
        private IBitmap icon;
        private bool check;
        private bool enabled;
        private bool visible;
        private string saveFileFilter;
        private string openFileFilter;

        /// <summary>
        /// Sets the text visible on the button.
        /// </summary>
        public string Text
        {
            set
            {
                text = value;
            }
        }

        /// <summary>
        /// Sets the name of the button.
        /// </summary>
        public string Name
        {
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Sets the index of the button.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            set
            {
                index = value;
            }
        }

        /// <summary>
        /// Gets or sets the shortcut key.
        /// </summary>
        /// <value>The shortcut key.</value>
        public InputKeys ShortcutKey
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the behavior of the button.
        /// </summary>
        public MenuButtonBehavior Behavior
        {
            set
            {
                behavior = value;
            }
        }

        /// <summary>
        /// Sets the location of the button.
        /// </summary>
        /// <value>The location.</value>
        public MenuButtonLocation Location
        {
            set
            {
                location = value;
            }
        }

        /// <summary>
        /// Gets or sets the shortcut key display string.
        /// </summary>
        /// <value>The shortcut key display string.</value>
        public string ShortcutKeyDisplayString
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the icon to assign to the button.
        /// </summary>
        /// <value>The icon.</value>
        public IBitmap Icon
        {
            set
            {
                icon = value;
            }
        }

        /// <summary>
        /// Sets whether the button should be highlighted.
        /// </summary>
        /// <value><see langword="true"/> if the button should be highlighted; otherwise, <see langword="false"/>.</value>
        public bool Checked
        {
            set
            {
                check = value;
            }
        }

        /// <summary>
        /// Defines the <see cref="ButtonAction" /> method associated with the button.
        /// </summary>
        public ButtonAction Action
        {
            get;
            set;
        }

        /// <summary>
        /// Assigns custom data to the button. Custom data is defined in sub-classes of <see cref="TalviMex.GuiManager" />.
        /// </summary>
        /// <value>The data.</value>
        public object Data
        {
            set
            {
                data = value;
            }
        }

        /// <summary>
        /// Sets whether the button is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            set
            {
                enabled = value;
            }
        }

        /// <summary>
        /// Sets whether the button is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            set
            {
                visible = value;
            }
        }

        /// <summary>
        /// Retrieves the child buttons.
        /// </summary>
        /// <value>The children buttons.</value>
        public List<MenuButton> Children
        {
            get;
            private set;
        }

        /// <summary>
        /// Sets the name of the file to save.
        /// </summary>
        /// <value>The name of the file to save.</value>
        public string SaveFileFilter
        {
            set
            {
                saveFileFilter = value;
            }
        }

        /// <summary>
        /// Sets the name of the file to open.
        /// </summary>
        /// <value>The name of the file to open.</value>
        public string OpenFileFilter
        {
            set
            {
                openFileFilter = value;
            }
        }

        ///<summary>
        ///Assigns custom data to the button. Custom data is defined in sub-classes of <see cref="TalviMex.GuiManager" />.
        ///</summary>
        private object data;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuButton" /> class.
        /// </summary>
        /// <param name="text">The text to be visible on the button.</param>
        public MenuButton(string text)
        {
            // Most properties here only have setters, so these defaults are stored in the private
            // fields.
            this.Text = text;
            this.Name = string.Empty;
            this.Action = null;
            this.Data = null;
            this.ShortcutKey = InputKeys.None;
            this.Icon = null;
            this.Checked = false;
            this.Visible = true;
            this.ShortcutKeyDisplayString = string.Empty;
            // Children always starts as an empty list and can only be replaced from inside the
            // class, so AppendChild never sees null.
            this.Children = new List<MenuButton>();

            this.Behavior = MenuButtonBehavior.AlwaysEnabled;
            this.Location = MenuButtonLocation.Auto;
            // This is 2^30 - 1, a large index that places the button after any button given an
            // explicit smaller index.
            this.Index = 1073741823;
            this.Enabled = true;
            this.SaveFileFilter = string.Empty;
            this.OpenFileFilter = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuButton" /> class.
        /// </summary>
        /// <param name="text">The text to be visible on the button.</param>
        /// <param name="action">The method defining the action of the button.</param>
        public MenuButton(string text, ButtonAction action)
            : this(text)
        {
            this.Action = action;
        }

        /// <summary>
        /// Adds the child button.
        /// </summary>
        /// <param name="child">The child button.</param>
        /// <returns>The added button.</returns>
        public MenuButton AppendChild(MenuButton child)
        {
            // AppendChild adds no check for null or for duplicates, and it returns the child
            // rather than this, so calls chain downward into the child.
            Children.Add(child);
            return child;
        }
    }
}
