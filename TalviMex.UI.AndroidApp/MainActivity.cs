/*
 * Hosts a worksheet editor as an Android activity. OnCreate builds an InteractiveWorksheet and an
 * AndroidSheet view that draws the worksheet's drawer, then wires events both ways: the worksheet
 * asks the view to repaint, and the view forwards touch, key, zoom and insert events to the
 * worksheet. A left drawer lists file and app commands, and a right drawer shows a grid of input
 * buttons whose contents come from worksheet.HandleButtonCommand. Files come in through a share
 * intent, the system picker (answered in OnActivityResult) or a listing of the Documents folder,
 * and they are saved through the picker or written straight into Documents. Across recreation, the
 * worksheet is serialized into the Bundle under "worksheet" and read back in OnCreate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Support.V4.Widget;
using Android.Text;

using TalviMex.Controls;
using TalviMex.Environment;
using TalviMex.Manager;
using SpecialFunctions;
using TalviMexFileType;

using Color = Android.Graphics.Color;
using Path = System.IO.Path;
using PointF = System.Drawing.PointF;

namespace TalviMex.UI.AndroidApp
{
    /// <summary>
    /// Orientation and screen-size changes are declared as handled by the activity, so Android does
    /// not recreate it on rotation; the new size reaches the worksheet through the sheet's resize
    /// event instead.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, MainLauncher = true)]
    public class MainActivity : Activity
    {
        /// <summary>
        /// The document model and editor; every menu, touch and file action below ends up calling
        /// into it.
        /// </summary>
        InteractiveWorksheet worksheet;
        /// <summary>
        /// The Android view that paints worksheet.drawer and raises the input events that are
        /// forwarded to the worksheet.
        /// </summary>
        AndroidSheet sheet;

        /// <summary>
        /// Fetched in OnCreate for the current culture; supplies the localized GUI strings and is
        /// handed to every FileContext used for saving and loading.
        /// </summary>
        SessionProfile sessionProfile;
        /// <summary>
        /// Computed once per process as "&lt;external storage&gt;/Documents"; the legacy open and
        /// save paths create this folder when it is missing.
        /// </summary>
        readonly static string DirectoryDocuments = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.ToString(), "Documents");
        /// <summary>
        /// Starts false and is set by the first layout change; it stays set for the rest of this
        /// activity instance's life.
        /// </summary>
        bool firstLayoutLoading;

        // the most top-level layout
        private LinearLayout main_layout;
        /// <summary>
        /// Hosts both side drawers; it is also hidden while an insert view fills the screen, and
        /// back makes it visible again.
        /// </summary>
        private ExtendedDrawer mDrawerLayout;
        private ListView mLeftDrawer;
        private GridView mRightDrawer;
        /// <summary>
        /// Left drawer labels; a row's position is cast to MenuItems on click, so their order must
        /// match that enum.
        /// </summary>
        private List<string> mLeftDataSet;
        /// <summary>
        /// Adapter bound to the right drawer right now; it is replaced whenever ButtonCommand gets
        /// new button data.
        /// </summary>
        private ItemAdapter mRightAdapter;

        /// <summary>
        /// Scrim for the left drawer, set in InitSideMenu to black with alpha 100 of 255.
        /// </summary>
        private Color darkBg;

        /// <summary>
        /// Sets up, in order: the session, plug-ins, worksheet, content view and sheet, then the
        /// event wiring, initial content, floating buttons and drawers. base.OnCreate is called
        /// last.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            SessionsManagerAssets.Create(Assets);

            // The profile is chosen from the device's current culture.
            sessionProfile = SessionsManager.Current.FetchProfile(new SessionOptions(System.Globalization.CultureInfo.CurrentCulture));

            // Plug-ins are registered once per process; an activity created anew in the same
            // process finds them registered.
            if (GlobalProfile.Plugins.Count == 0)
            {
                PluginsManager.LoadReferenced<Controls.TextImpl>();
                PluginsManager.LoadReferenced<Controls.MathImpl>();
                PluginsManager.LoadReferenced<Controls.AreaImpl>();
                PluginsManager.LoadReferenced<Controls.PictureImpl>();
                PluginsManager.LoadReferenced<Controls.PlotImpl>();

                PluginsManager.LoadReferenced<TalviMexFileType.TalviMexFileType>();

                PluginsManager.LoadReferenced<SpecialFunctionsFast>();
                PluginsManager.LoadReferenced<SpecialFunctions.SpecialFunctions>();
            }

            // ui part

            worksheet = new InteractiveWorksheet(sessionProfile, PresentationMode.View, GlobalProfile.Scale(0.6f), false, true);

            // Cut, copy and paste commands sent to the worksheet go through this AndroidClipboard
            // bound to the activity.
            worksheet.Clipboard = new AndroidClipboard(this);
            worksheet.Params.AutoEvaluation = true;
            
            // The layout must be set before the FindViewById calls below, which otherwise return
            // null.
            SetContentView(Resource.Layout.Main);

            RelativeLayout relativeMainLayout = FindViewById<RelativeLayout>(Resource.Id.mainLayout);
            // The sheet is built around the worksheet's drawer now but is only added to the layout
            // further down, after the initial content is loaded.
            sheet = new AndroidSheet(this, relativeMainLayout, worksheet.drawer);

            // event handlers binding

            worksheet.OnInvalidateRequested += sheet.Invalidate;
            // Both the full and the rectangle invalidate requests end in the view's Invalidate.
            worksheet.OnInvalidateRectRequested += sheet.Invalidate;
            // Touch, move, zoom, key, focus and insert events go straight to worksheet methods.
            // Layout, resize, long press and double tap go to handlers in this class.
            sheet.OnMouseDownHandler += worksheet.MouseDown;
            sheet.OnMouseUpHandler += worksheet.MouseUp;
            sheet.OnMoveHandler += worksheet.MoveEx;
            sheet.OnZoomEvent += worksheet.Zoom;
            sheet.OnKeyPressHandler += worksheet.Editor.KeyPress;
            sheet.OnGotFocusHandler += worksheet.GotFocus;
            sheet.OnInsertHandler += worksheet.Insert;
            // Runs ResetPosition on the first layout pass only.
            sheet.LayoutChange += Sheet_LayoutChange;
            // Because rotation does not recreate the activity, this resize event is how a new
            // screen size reaches worksheet.LayoutChanged.
            sheet.OnResizeHandler += Sheet_SizeChange;
            sheet.OnLongPressEvent += Sheet_OnLongPressEvent;
            sheet.OnDoubleTapEvent += Sheet_OnDoubleTapEvent;

            // open worksheet handler
            if (bundle != null)
            {
                // A non-null bundle means the activity is being recreated, so the worksheet is
                // rebuilt from the bytes that OnSaveInstanceState stored.
                OnRestoreState(bundle);
            }
            else if (Intent.Action == Intent.ActionSend)
            {
                // Only the first shared item is opened; its content URI is read through the
                // ContentResolver, and the URI path serves as the file name.
                ClipData.Item cd = Intent.ClipData.GetItemAt(0);
                var reader = ContentResolver.OpenInputStream(cd.Uri);
                worksheet.OpenFile(reader, cd.Uri.Path, new SizeF(sheet.Width, sheet.Height));
            }

            // The sheet fills its parent in both directions.
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                                                                                    ViewGroup.LayoutParams.MatchParent);

            relativeMainLayout.AddView(sheet, layoutParams);

            // side menu 

            var buttonRight = new ButtonEx(this, FloatingButtonType.RightSide);
            // The right floating button opens the button grid; tapping it while the grid is open
            // does nothing.
            buttonRight.Click += delegate (object o, EventArgs e)
            {
                // check if it is closed, then open it
                if (!mDrawerLayout.IsDrawerOpen(mRightDrawer))
                {
                    mDrawerLayout.OpenDrawer(mRightDrawer);
                }
            };
            relativeMainLayout.AddView(buttonRight, buttonRight.GenerateLayoutParams());

            // The left floating button opens the command list in the same way.
            var buttonLeft = new ButtonEx(this, FloatingButtonType.LeftSide);
            buttonLeft.Click += delegate (object o, EventArgs e)
            {
                // check if it is closed, then open it
                if (!mDrawerLayout.IsDrawerOpen(mLeftDrawer))
                {
                    mDrawerLayout.OpenDrawer(mLeftDrawer);
                }
            };
            relativeMainLayout.AddView(buttonLeft, buttonLeft.GenerateLayoutParams());

            // Registration makes Android call OnCreateContextMenu for the sheet; the long-press
            // handler triggers it with sheet.ShowContextMenu.
            RegisterForContextMenu(sheet);

            // Needs the content view and sessionProfile set above; it also fills the right drawer
            // for the first time.
            InitSideMenu();

            base.OnCreate(bundle);
        }

        /// <summary>
        /// Asks the worksheet to lay itself out again for the sheet's current pixel size; it runs
        /// after the first layout and after a new worksheet is created.
        /// </summary>
        public void ResetPosition()
        {
            worksheet.ResetPosition(sheet.Width, sheet.Height);
        }

        /// <summary>
        /// Layout changes can fire many times, but only the first one resets the position; later
        /// passes leave the current view as it is.
        /// </summary>
        void Sheet_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            if (firstLayoutLoading)
                return;

            firstLayoutLoading = true; // responds to multiply calls

            ResetPosition();
        }

        void Sheet_SizeChange(Size size)
        {
            // updates the rendering area depending on orientation changing
            worksheet.LayoutChanged(size.Width, size.Height);
        }

        /// <summary>
        /// False while the right button drawer is open. This matches MDrawerLayout_DrawerOpened,
        /// which hides the soft keyboard when that drawer opens.
        /// </summary>
        public bool IsKeyboardSupported
        {
            get
            {
                return !mDrawerLayout.IsDrawerOpen(mRightDrawer);
            }
        }

        #region Side Menu

        /// <summary>
        /// Looks up the drawer views, hooks the slide and open events, builds the left list from
        /// localized strings and fills the right grid with the "0-9" set. It must run after
        /// SetContentView and after sessionProfile is loaded.
        /// </summary>
        void InitSideMenu()
        {
            // Alpha 100 of 255 gives a roughly 39% black scrim behind the left drawer.
            darkBg = new Color(0, 0, 0, 100);

            main_layout = FindViewById<LinearLayout>(Resource.Id.main);

            mDrawerLayout = FindViewById<ExtendedDrawer>(Resource.Id.drawer_layout);
            mDrawerLayout.DrawerSlide += MDrawerLayout_DrawerSlide;
            mDrawerLayout.DrawerOpened += MDrawerLayout_DrawerOpened;

            mLeftDrawer = FindViewById<ListView>(Resource.Id.left_drawer);
            mRightDrawer = FindViewById<GridView>(Resource.Id.right_drawer);

            // The integer tags tell the two drawers apart: 0 for the left one, 1 for the right
            // one.
            mLeftDrawer.Tag = 0;
            mRightDrawer.Tag = 1;

            // create the left drawer data
            mLeftDataSet = new List<string>();
            // These six rows take positions 0 to 5. An ArrayAdapter's item id equals the row
            // position, so each row maps to the MenuItems value with that number. A trailing "..."
            // marks rows that open a further dialog.
            mLeftDataSet.Add(sessionProfile.CurrentLanguage.StringsGUI[30]);
            mLeftDataSet.Add(sessionProfile.CurrentLanguage.StringsGUI[10] + "...");
            mLeftDataSet.Add(sessionProfile.CurrentLanguage.StringsGUI[12] + "...");
            mLeftDataSet.Add(sessionProfile.CurrentLanguage.StringsGUI[74] + "...");
            mLeftDataSet.Add(sessionProfile.CurrentLanguage.StringsGUI[219] + "...");
            mLeftDataSet.Add(sessionProfile.CurrentLanguage.StringsGUI[37]);
            // set the left drawer adapter

            var adp1 = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, mLeftDataSet);

            // The list adapter is the built-in one-line text row.
            mLeftDrawer.Adapter = adp1;

            mLeftDrawer.ItemClick += MLeftDrawer_ItemClick;

            // set right drawer data 
            ButtonCommand("0-9");

            // A tap on the grid turns the tapped position into an action string through
            // mRightAdapter and sends it to ButtonCommand.
            mRightDrawer.ItemClick += MRightDrawer_ItemClick;
        }

        /// <summary>
        /// Opening the right drawer hides the soft keyboard, so the grid buttons take over as the
        /// input surface.
        /// </summary>
        private void MDrawerLayout_DrawerOpened(object sender, Android.Support.V4.Widget.DrawerLayout.DrawerOpenedEventArgs e)
        {
            if (e.DrawerView == mRightDrawer)
            {
                sheet.HideKeyboard();
            }
        }

        /// <summary>
        /// Runs on every slide step: the right drawer gets a transparent scrim so the worksheet
        /// stays fully visible behind the buttons, and the left drawer gets darkBg.
        /// </summary>
        private void MDrawerLayout_DrawerSlide(object sender, Android.Support.V4.Widget.DrawerLayout.DrawerSlideEventArgs e)
        {
            if (e.DrawerView == mRightDrawer)
            {
                mDrawerLayout.SetScrimColor((int)Color.Transparent);
            }
            else
            {
                mDrawerLayout.SetScrimColor((int)darkBg);
            }
        }

        /// <summary>
        /// The drawer is closed before the chosen action runs, so dialogs open over an unobstructed
        /// sheet.
        /// </summary>
        private void MLeftDrawer_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            mDrawerLayout.CloseDrawer(mLeftDrawer);


            // e.Id is the ArrayAdapter row id, which is the row's position in mLeftDataSet.
            switch ((MenuItems)e.Id)
            {
                // new
                case MenuItems.New:
                    CreateNewWorksheet();
                    break;

                // open
                case MenuItems.Open:
                    // From API 19, the system chooser with ActionGetContent and any MIME type is
                    // used; the chosen URI comes back in OnActivityResult under
                    // RequestCodes.OpenFile.
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
                    {
                        Intent target, intent;

                        target = new Intent(Intent.ActionGetContent);
                        target.SetType("*/*");

                        intent = Intent.CreateChooser(target, "Select...");

                        StartActivityForResult(intent, (int)RequestCodes.OpenFile);
                    }
                    else if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
                    {
                        // marshmallows
                        if (CheckPermission(Manifest.Permission.ReadExternalStorage))
                        {
                            // Lists the supported files found in the Documents folder.
                            ShowOpenFileDialogLegacy();
                        }
                        else
                            RequestPermission(Manifest.Permission.ReadExternalStorage, "Open External Storage permission allows us to open supported Worksheets from your local storage. Please allow this permission in App Settings.");
                    }
                    else
                        ShowOpenFileDialogLegacy();
                    break;

                // save as
                case MenuItems.SaveAs:
                    // From API 19, the system create-document screen picks the target; its URI
                    // comes back under RequestCodes.SaveFile. The return skips the name prompt
                    // below.
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
                    {
                        Intent dialog = new Intent(Intent.ActionCreateDocument);
                        dialog.AddCategory(Intent.CategoryOpenable);
                        dialog.SetType("*/*");
                        // The worksheet title is offered as the suggested file name.
                        dialog.PutExtra(Intent.ExtraTitle, worksheet.Params.Title);

                        StartActivityForResult(dialog, (int)RequestCodes.SaveFile);
                        return;
                    }

                    // prepare a save file dialog
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    // Older path: asks for a file name, prefilled with the current file name
                    // without its directory, and saves into Documents.
                    builder.SetTitle("File name");
                    builder.SetMessage("File will be created inside Documents folder:");

                    var input = new EditText(this) { Text = Path.GetFileName(worksheet.Params.FileName), InputType = InputTypes.ClassText };
                    builder.SetView(input);

                    builder.SetPositiveButton("OK", (dialog, which) =>
                    {
                        // check for an extension in the new name
                        worksheet.Params.FileName = input.Text;
                        // Names without a dot get ".sm" added, so "notes" becomes "notes.sm". A
                        // name such as "notes.v2" is kept as typed, because any dot counts.
                        if (worksheet.Params.FileName.IndexOf('.') == -1)
                        {
                            worksheet.Params.FileName = worksheet.Params.FileName + ".sm";
                        }

                        // do the work
                        if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
                        {
                            // marshmallows
                            if (CheckPermission(Manifest.Permission.WriteExternalStorage))
                                ShowSaveFileDialogLegacyPrompt(CurrentWorksheetFileName);
                            else
                                RequestPermission(Manifest.Permission.WriteExternalStorage, "Write External Storage permission allows us to save Worksheets to your local storage. Please allow this permission in App Settings.");
                        }
                        else
                            ShowSaveFileDialogLegacyPrompt(CurrentWorksheetFileName);
                    });

                    // Cancel closes the prompt and leaves Params.FileName unchanged, because the
                    // name is only copied in the OK handler.
                    builder.SetNegativeButton("Cancel", (dialog, which) => { });

                    builder.Show();
                    break;

                // examples
                case MenuItems.Examples:
                    OpenExamplesList();
                    break;

                // insert
                case MenuItems.Insert:
                    OpenInsertList();
                    break;

                // about
                case MenuItems.About:
                    // Any fragment tagged "dialog" is removed in the same transaction, so only one
                    // About dialog is shown at a time. The back-stack entry lets back dismiss it.
                    var transaction = FragmentManager.BeginTransaction();
                    var prev = FragmentManager.FindFragmentByTag("dialog");
                    if (prev != null)
                    {
                        transaction.Remove(prev);
                    }

                    transaction.AddToBackStack(null);

                    AboutDialog aboutDialog = new AboutDialog(worksheet);
                    aboutDialog.Show(transaction, "dialog");
                    break;
            }
        }

        /// <summary>
        /// True only when the permission is currently granted.
        /// </summary>
        bool CheckPermission(string permission)
        {
            return Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, permission) == Permission.Granted;
        }

        /// <summary>
        /// When Android says a rationale should be shown, this only shows the explanation toast and
        /// does not ask, so the user has to grant the permission in settings. Otherwise the system
        /// prompt is raised with PERMISSION_REQUEST_CODE.
        /// </summary>
        void RequestPermission(string permission, string explanation)
        {
            if (Android.Support.V4.App.ActivityCompat.ShouldShowRequestPermissionRationale(this, permission))
            {
                Toast.MakeText(this, explanation, ToastLength.Long).Show();
                return;
            }

            Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new[] { permission }, PERMISSION_REQUEST_CODE);
        }

        /// <summary>
        /// Matched in OnRequestPermissionsResult to recognize answers to this activity's own
        /// requests.
        /// </summary>
        const int PERMISSION_REQUEST_CODE = 1;

        /// <summary>
        /// Only reports the outcome with a toast. The open or save that asked for permission is not
        /// retried, so the user must pick the menu item again.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == PERMISSION_REQUEST_CODE)
            {
                // Only the first result is checked, since each request asks for a single
                // permission.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    Toast.MakeText(this, "Permission Granted, Now you can use local drive.", ToastLength.Long).Show();
                }
                else
                {
                    Toast.MakeText(this, "Permission Denied, You cannot use local drive.", ToastLength.Long).Show();
                }
            }
        }

        /// <summary>
        /// Shows the open file legacy dialog - before Android 4.4 (19).
        /// </summary>
        void ShowOpenFileDialogLegacy()
        {
            // Any failure while listing or building the dialog is shown as an alert with the
            // exception message.
            try
            {
                // create directory
                if (!Directory.Exists(DirectoryDocuments))
                    Directory.CreateDirectory(DirectoryDocuments);

                // prepare a list of sources
                openFiles = new List<string>();
                // Searches Documents and all its subfolders for each supported extension.
                // openFiles keeps full paths in the same order as the dialog rows, so
                // OpenFileClicked can index it by e.Which.
                foreach (var ext in DataFiles.GetOpenFileTypesExtensions())
                    openFiles.AddRange(Directory.GetFiles(DirectoryDocuments, string.Format("*{0}", ext), SearchOption.AllDirectories));

                // check if there is any file
                if (openFiles.Count == 0)
                {
                    // An empty result ends with an alert, and no dialog is shown.
                    SessionsManager.Current.Specifics.ShowAlert("Documents directory is empty.", GlobalProfile.Info.PrettyTitle);
                    return;
                }

                // prepare list of file names
                string[] items = new string[openFiles.Count];

                // The dialog rows show bare file names; the full paths stay in openFiles.
                for (int i = 0; i < openFiles.Count; i++)
                    items[i] = Path.GetFileName(openFiles[i]);

                // prepare a open file dialog
                AlertDialog dialog;

                // The builder is disposed once the dialog exists; the dialog is shown afterwards.
                using (AlertDialog.Builder builder = new AlertDialog.Builder(this))
                {
                    builder.SetItems(items, OpenFileClicked);
                    builder.SetNegativeButton(sessionProfile.CurrentLanguage.StringsGUI[158], (s, a) => { /* cancel */ });
                    dialog = builder.Create();
                }

                dialog.Show();
            }
            catch (Exception ex)
            {
                SessionsManager.Current.Specifics.ShowAlert(string.Format("Error: {0}", ex.Message), GlobalProfile.Info.PrettyTitle);
            }
        }

        /// <summary>
        /// Dialog button clicks report negative Which values, and the bounds check drops those
        /// along with any out-of-range row.
        /// </summary>
        void OpenFileClicked(object sender, DialogClickEventArgs e)
        {
            if (e.Which >= 0 && e.Which < openFiles.Count)
                worksheet.OpenFile(openFiles[e.Which], new SizeF(sheet.Width, sheet.Height));
        }

        /// <summary>
        /// Joins Documents with Params.FileName and creates the folder if needed, so reading this
        /// property can touch the file system.
        /// </summary>
        string CurrentWorksheetFileName
        {
            get
            {
                // create directory
                if (!Directory.Exists(DirectoryDocuments))
                    Directory.CreateDirectory(DirectoryDocuments);

                return Path.Combine(DirectoryDocuments, worksheet.Params.FileName);
            }
        }

        /// <summary>
        /// An existing file prompts for confirmation; "No" leaves it untouched. The "Yes" callback
        /// runs after this method has returned, so this try block covers only the direct save.
        /// </summary>
        void ShowSaveFileDialogLegacyPrompt(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Confirm");
                    builder.SetMessage("Do you want to replace existing file with the same name?");

                    builder.SetPositiveButton("Yes", (dialog, which) => { ShowSaveFileDialogLegacy(fileName); });
                    builder.SetNegativeButton("No", (dialog, which) => { });

                    builder.Show();
                }
                else
                    ShowSaveFileDialogLegacy(fileName);
            }
            catch (Exception ex)
            {
                SessionsManager.Current.Specifics.ShowAlert(string.Format("Error: {0}", ex.Message), GlobalProfile.Info.PrettyTitle);
            }
        }

        /// <summary>
        /// FileMode.Create creates the file or truncates an existing one, and FileShare.None holds
        /// it exclusively while writing. The save runs synchronously with no UI; errors and missing
        /// plug-ins are reported as toasts.
        /// </summary>
        void ShowSaveFileDialogLegacy(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                // With SaveInTempFile off, the data is written directly into this stream.
                FileContext ctx = new FileContext(sessionProfile, fileName) { SaveInTempFile = false };
                ctx.SuppressUI = true;
                ctx.Async = false;

                ctx.ErrorOccured += Ctx_ErrorOccured;
                ctx.PluginsRequested += Ctx_PluginsRequested;
                ctx.OnActionCompleted += Ctx_OnActionCompleted;

                // Because Async is false, saving finishes before the using block closes the
                // stream.
                DataFiles.SaveFileType(stream, worksheet, ctx);
            }
        }

        void MRightDrawer_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var action = mRightAdapter.GetAction(e.Position);
            ButtonCommand(action);
        }

        /// <summary>
        /// The worksheet interprets the command text. A non-null result is a new set of buttons,
        /// which replaces the grid's adapter; null keeps the current grid. At startup, "0-9" fills
        /// the grid this way.
        /// </summary>
        void ButtonCommand(string text)
        {
            var data = worksheet.HandleButtonCommand(text);

            if (data != null)
            {
                // convert to Android structure
                mRightAdapter = new ItemAdapter(this, data);
                mRightDrawer.Adapter = mRightAdapter;
            }
        }
        #endregion

        #region Android Menu 

        /// <summary>
        /// The hardware menu key opens the left drawer instead of building an options menu.
        /// </summary>
        public override bool OnCreatePanelMenu(int featureId, IMenu menu)
        {
            if (!mDrawerLayout.IsDrawerOpen(mLeftDrawer))
            {
                mDrawerLayout.OpenDrawer(mLeftDrawer);
            }

            return true;
        }

        /// <summary>
        /// Same behavior as OnCreatePanelMenu for the options-menu callback.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (!mDrawerLayout.IsDrawerOpen(mLeftDrawer))
            {
                mDrawerLayout.OpenDrawer(mLeftDrawer);
            }

            return true;
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Rebuilt each time the menu opens. Cut and copy need a current region, paste needs clip
        /// data, and undo and redo depend on the history flags. Delete, select all and evaluate are
        /// always listed. The second argument is the id read in OnContextItemSelected, and the
        /// third sets the display order.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            if (v == sheet)
            {
                if (worksheet.HasCurrentRegion)
                {
                    menu.Add(0, (int)MenuItems.Cut, 1, sessionProfile.CurrentLanguage.StringsGUI[16]);
                    menu.Add(0, (int)MenuItems.Copy, 2, sessionProfile.CurrentLanguage.StringsGUI[17]);
                }
                if (worksheet.HasClipData)
                    menu.Add(0, (int)MenuItems.Paste, 3, sessionProfile.CurrentLanguage.StringsGUI[18]);

                menu.Add(0, (int)MenuItems.Delete, 6, sessionProfile.CurrentLanguage.StringsGUI[19]);
                menu.Add(0, (int)MenuItems.SelectAll, 7, sessionProfile.CurrentLanguage.StringsGUI[86]);

                // Status is a flag set, so undo and redo can both be offered at once.
                if ((worksheet.History.Status & HistoryManager.StepType.Backward) == HistoryManager.StepType.Backward)
                    menu.Add(0, (int)MenuItems.Undo, 8, sessionProfile.CurrentLanguage.StringsGUI[14]);
                if ((worksheet.History.Status & HistoryManager.StepType.Forward) == HistoryManager.StepType.Forward)
                    menu.Add(0, (int)MenuItems.Redo, 9, sessionProfile.CurrentLanguage.StringsGUI[15]);

                menu.Add(0, (int)MenuItems.Eval, 10, sessionProfile.CurrentLanguage.StringsGUI[20]);
            }
        }

        /// <summary>
        /// Most items become command words passed to worksheet.Insert, the same entry point the
        /// sheet's insert event uses. Returning true marks the item as handled.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            switch ((MenuItems)item.ItemId)
            {
                case MenuItems.Delete:
                    worksheet.Insert("DELETE");
                    break;

                case MenuItems.SelectAll:
                    worksheet.Insert("SELECTALL");
                    break;

                case MenuItems.Eval:
                    // Evaluates the range from 0 to int.MaxValue, then repaints the view.
                    worksheet.StartEvaluation(0, int.MaxValue, true, false);
                    sheet.Invalidate();
                    break;

                case MenuItems.Cut:
                    worksheet.Insert("CUT");
                    break;

                case MenuItems.Copy:
                    worksheet.Insert("COPY");
                    break;

                case MenuItems.Paste:
                    worksheet.Insert("PASTE");
                    break;

                case MenuItems.Undo:
                    worksheet.Insert("UNDO");
                    break;

                case MenuItems.Redo:
                    worksheet.Insert("REDO");
                    break;
            }

            return true;
        }

        #endregion

        #region Activity Flow

        /// <summary>
        /// Records whether the left drawer is open, then serializes the worksheet into the bundle
        /// with the same file-type writer used for saving.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (mDrawerLayout.IsDrawerOpen((int)GravityFlags.Left))
            {
                outState.PutString("DrawerState", "Opened");
            }
            else
            {
                outState.PutString("DrawerState", "Closed");
            }

            // prepare a save file dialog
            FileContext ctx = new FileContext(sessionProfile, "Worksheet.sm");
            ctx.SuppressUI = true;
            ctx.Async = false;

            using (MemoryStream stream = new MemoryStream())
            {
                DataFiles.SaveFileType(stream, worksheet, ctx);
                // The whole worksheet is stored as bytes under "worksheet"; OnRestoreState reads
                // this key back.
                outState.PutByteArray("worksheet", stream.ToArray());
            }

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Mirrors OnSaveInstanceState. It is called from OnCreate when a bundle exists and calls
        /// base.OnRestoreInstanceState itself.
        /// </summary>
        private void OnRestoreState(Bundle savedInstanceState)
        {
            FileContext ctx = new FileContext(sessionProfile, "Worksheet.sm");
            ctx.SuppressUI = true;
            ctx.Async = false;

            using (MemoryStream stream = new MemoryStream())
            {
                var array = savedInstanceState.GetByteArray("worksheet");
                stream.Write(array, 0, array.Length);
                // Writing leaves the position at the end, so without this rewind the reader would
                // find no data.
                stream.Position = 0; // important!
                DataFiles.OpenFileType(stream, worksheet, ctx);
            }

            base.OnRestoreInstanceState(savedInstanceState);
        }

        #endregion

        #region Sheet Events

        /// <summary>
        /// Opens the context menu on a long press, except when the press lands on a selection start
        /// or end handle.
        /// </summary>
        private void Sheet_OnLongPressEvent(PointF pnt)
        {
            // workaround to launch context menu

            // don't do this when there is a selection and we are in the middle of selection process
            if (worksheet.drawer.HasSelection)
            {
                if (worksheet.drawer.IsSelectionStart(pnt) || worksheet.drawer.IsSelectionEnd(pnt))
                    return;
            }

            sheet.ShowContextMenu();
        }

        /// <summary>
        /// With no current region, a double tap zooms by a factor of 2 around the tapped point.
        /// Otherwise it is passed to the sheet as a click with count 2.
        /// </summary>
        private void Sheet_OnDoubleTapEvent(PointF pnt)
        {
            if (!worksheet.HasCurrentRegion)
                worksheet.Zoom(2.0f, pnt.X, pnt.Y, new SizeF(sheet.Width, sheet.Height), true);
            else
                sheet.DoClick(pnt.X, pnt.Y, 2);
        }

        #endregion

        #region Menu Calls


        /// <summary>
        /// Clears the worksheet, then fits the view to the sheet again.
        /// </summary>
        private void CreateNewWorksheet()
        {
            worksheet.Renew();
            ResetPosition();
        }

        /// <summary>
        /// Lists worksheet.Examples through ExamplesAdapter; a row's position indexes that same
        /// list.
        /// </summary>
        void OpenExamplesList()
        {
            AlertDialog dialog;

            using (AlertDialog.Builder builder = new AlertDialog.Builder(this))
            {
                builder.SetAdapter(new ExamplesAdapter(this, worksheet.Examples), ExamplesListClicked);
                builder.SetNegativeButton(sessionProfile.CurrentLanguage.StringsGUI[158], (s, a) => { /* cancel */ });
                dialog = builder.Create();
            }

            dialog.Show();
        }

        void ExamplesListClicked(object sender, DialogClickEventArgs e)
        {
            // e.Which indexes Examples directly; the file is read by name through the session
            // manager.
            DataFile example = worksheet.Examples[e.Which];
            worksheet.OpenFile(SessionsManager.Current.GetFileByName(example.FileName), example.FileName, new SizeF(sheet.Width, sheet.Height));
        }

        /// <summary>
        /// Four rows at positions 0 to 3, which InsertListClicked handles by number, so their order
        /// must match its cases.
        /// </summary>
        void OpenInsertList()
        {
            AlertDialog dialog;

            using (AlertDialog.Builder builder = new AlertDialog.Builder(this))
            {
                List<string> strings = new List<string>();
                strings.Add(sessionProfile.CurrentLanguage.StringsGUI[129] + "...");
                strings.Add(sessionProfile.CurrentLanguage.StringsGUI[88] + "...");
                strings.Add(sessionProfile.CurrentLanguage.StringsGUI[248] + "...");       // Units
                strings.Add(sessionProfile.CurrentLanguage.StringsGUI[188] + "...");
                var list = strings;

                builder.SetItems(list.ToArray(), InsertListClicked);
                builder.SetNegativeButton(sessionProfile.CurrentLanguage.StringsGUI[158], (s, a) => { /* cancel */ });
                dialog = builder.Create();
            }

            dialog.Show();
        }

        /// <summary>
        /// Row 0 opens the matrix dialog. Rows 1 to 3 hide the drawer layout and put a full-screen
        /// insert view into main_layout through SetCurrentView; back brings the drawers back.
        /// </summary>
        void InsertListClicked(object sender, DialogClickEventArgs e)
        {
            switch (e.Which)
            {
                case 0: // matrix
                    InsertDialogs.InsertMatrix(this, worksheet);
                    break;

                case 1:// Functions
                    mDrawerLayout.Visibility = ViewStates.Gone;
                    var matrixInfoFunc = new SelectFunctionDialogInfo(worksheet.SessionProfile);
                    var viewfunc = InsertDialogs.InsertDialogContent(this, worksheet, matrixInfoFunc);
                    main_layout.AddView(viewfunc);
                    SetCurrentView(viewfunc);
                    break;

                // units
                case 2: // Units
                    mDrawerLayout.Visibility = ViewStates.Gone;
                    var matrixInfoUnit = new SelectUnitDialogInfo(worksheet.SessionProfile);
                    var viewunit = InsertDialogs.InsertDialogContent(this, worksheet, matrixInfoUnit);
                    main_layout.AddView(viewunit);
                    SetCurrentView(viewunit);
                    break;

                // operators
                case 3:
                    mDrawerLayout.Visibility = ViewStates.Gone;
                    var matrixInfoOps = new SelectOperatorDialogInfo(worksheet.SessionProfile);
                    var viewfops = InsertDialogs.InsertDialogContent(this, worksheet, matrixInfoOps);
                    main_layout.AddView(viewfops);
                    SetCurrentView(viewfops);
                    break;
            }
        }
        #endregion

        // hides other UI and shows specified, another approach to use fragments or dialogs
        public void SetCurrentView(View view)
        {
            // The drawer layout is only hidden, so it can be shown again; other children that are
            // not the given view are removed.
            var childCount = main_layout.ChildCount;

            // iterate through children
            for (int i = 0; i < childCount; i++)
            {
                // get the child 
                var child = main_layout.GetChildAt(i);

                // hide drawer
                if (child.Id == Resource.Id.drawer_layout)
                    child.Visibility = ViewStates.Gone;
                else if (child != view)
                    main_layout.RemoveViewAt(i); // cleanup old 
            }

            // When OnBackPressed passes mDrawerLayout, the loop first hides it and this line shows
            // it again, while the insert views are removed.
            view.Visibility = ViewStates.Visible;
        }

        // back to UI button handler
        public override void OnBackPressed()
        {
            // Back first closes the right drawer, then the left drawer, then unfocuses the current
            // region, and only then leaves the activity. While an insert view is showing, back
            // returns to the drawer layout.
            if (mDrawerLayout.Visibility == ViewStates.Visible)
            {
                if (mDrawerLayout.IsDrawerOpen(mRightDrawer))
                    mDrawerLayout.CloseDrawer(mRightDrawer);
                else if (mDrawerLayout.IsDrawerOpen(mLeftDrawer))
                    mDrawerLayout.CloseDrawer(mLeftDrawer);
                else if (worksheet.HasCurrentRegion)
                    worksheet.CurrentRegion.Focused = false;
                else
                    base.OnBackPressed();
            }
            else
            {
                SetCurrentView(mDrawerLayout);
            }
        }

        /// <summary>
        /// Used by both save paths; the reported message appears as a short toast.
        /// </summary>
        private void Ctx_ErrorOccured(ActionContext context, string message)
        {
            Toast.MakeText(ApplicationContext, message, ToastLength.Short).Show();
            context.Cancel = false;
        }
        /// <summary>
        /// Missing plug-ins during a save are reported as a long toast.
        /// </summary>
        private void Ctx_PluginsRequested(ActionContext context)
        {
            Toast.MakeText(ApplicationContext, "Some plug-ins are missing", ToastLength.Long).Show();
            context.Cancel = false;
        }

        /// <summary>
        /// The parameter named sheet is the saved Worksheet, not the Android view field, so this
        /// repaints the worksheet itself.
        /// </summary>
        private void Ctx_OnActionCompleted(Worksheet sheet, bool success)
        {
            if (!success)
                Toast.MakeText(ApplicationContext, "Error occured while saving a file", ToastLength.Long).Show();

            sheet.Invalidate(); // we need to repaint here to show the changes to the worksheet name
        }

        /// <summary>
        /// Passed to StartActivityForResult and matched in OnActivityResult: OpenFile is 0 and
        /// SaveFile is 1.
        /// </summary>
        enum RequestCodes
        {
            OpenFile = 0,
            SaveFile
        }

        /// <summary>
        /// Full paths from the last Documents listing, indexed by the dialog row.
        /// </summary>
        List<string> openFiles;

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            // Cancelled picks and results without data are ignored.
            if (data == null || resultCode != Result.Ok)
                return;

            if (requestCode == (int)RequestCodes.OpenFile)
            {
                var uri = data.Data;
                var type = ContentResolver.GetType(uri);
                var reader = ContentResolver.OpenInputStream(uri);

                // A toast warns when the stream reports no data; the copy and open below still
                // run.
                if (!reader.IsDataAvailable())
                    Toast.MakeText(ApplicationContext, "Data is not available", ToastLength.Short).Show();

                // The picker stream is copied into memory and rewound to 0 before opening, since
                // OpenFile reads from the current position.
                MemoryStream memoryStream = new MemoryStream();
                reader.CopyTo(memoryStream);
                memoryStream.Position = 0; // important
                // The URI's encoded path is used as the file name.
                worksheet.OpenFile(memoryStream, uri.EncodedPath, new SizeF(sheet.Width, sheet.Height));
            }
            else if (requestCode == (int)RequestCodes.SaveFile)
            {
                // prepare a save file dialog
                using (Stream stream = ContentResolver.OpenOutputStream(data.Data))
                {
                    // Writes to the output stream for the chosen URI with the same settings and
                    // handlers as the legacy save. The stream is disposed once the synchronous
                    // save returns.
                    FileContext ctx = new FileContext(sessionProfile, "Worksheet.sm") { SaveInTempFile = false };
                    ctx.SuppressUI = true;
                    ctx.Async = false;

                    ctx.ErrorOccured += Ctx_ErrorOccured;
                    ctx.PluginsRequested += Ctx_PluginsRequested;
                    ctx.OnActionCompleted += Ctx_OnActionCompleted;

                    DataFiles.SaveFileType(stream, worksheet, ctx);
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
