/*
 * Hosts a document, painted by a DocumentScaler, in an Android view and turns touch, gesture and
 * keyboard input into delegate calls. Each touch first reports focus, then mouse down or up, then
 * goes to a scale detector and a gesture detector whose listeners raise zoom, move, tap,
 * double-tap and long-press callbacks. Text arrives through a transparent EditText added to the
 * container: each change is forwarded and the field is emptied, while command keys are forwarded
 * as upper-case words. Every Invalidate overload posts its redraw to a captured
 * SynchronizationContext instead of running at once.
 */
namespace TalviMex.UI.AndroidApp
{
    using Android.Content;
    using Android.Graphics;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;
    using TalviMex.Drawing;
    using TalviMex.Controls;
    using TalviMex.Manager;
    using System;
    using Context = Android.Content.Context;
    using Rectangle = System.Drawing.Rectangle;
    using RectangleF = System.Drawing.RectangleF;
    using PointF = System.Drawing.PointF;
    using System.Drawing;
    using Android.Runtime;
    using Android.Systems;
    using System.Threading;

    public class AndroidSheet : View
    {
        /// <summary>
        /// Posts actions to the SynchronizationContext that was current when this class's static
        /// field was initialized. If that context was null, Invoke drops the action without running
        /// it.
        /// </summary>
        public class InvokeHelper
        {
            /// <summary>
            /// Public and mutable; its value depends on which thread first causes the class's
            /// static initialization.
            /// </summary>
            public static SynchronizationContext mainSyncronisationContext = SynchronizationContext.Current;

            public static void Invoke(Action action)
            {
                mainSyncronisationContext?.Post(e => action(), null);
            }
        }

        private readonly ScaleGestureDetector mScaleDetector;
        private readonly GestureDetector mGestureDetector;

        public SimpleTouchDelegate OnDoubleTapEvent;
        public SimpleTouchDelegate OnLongPressEvent;
        public ResizeDelegate OnResizeHandler;
        public ZoomDelegate OnZoomEvent;
        public MoveDelegate OnMoveHandler;
        /// <summary>
        /// OnGotFocusHandler, OnMouseDownHandler, OnMouseUpHandler and OnInsertHandler are called
        /// without a null check, so they must be assigned before input arrives.
        /// </summary>
        public OnMouseDelegate OnMouseDownHandler;
        public OnMouseDelegate OnMouseUpHandler;
        public OnKeyPressDelegate OnKeyPressHandler;
        public OnGotFocusDelegate OnGotFocusHandler;
        public OnInsertDelegate OnInsertHandler;

        private readonly MainActivity activity;
        private readonly DocumentScaler<RegionBase> drawer;
        private EditText hiddenInput;

        public AndroidSheet(MainActivity activity, RelativeLayout mainContainer, DocumentScaler<RegionBase> drawer) : base(activity)
        {
            this.drawer = drawer;

            this.activity = activity;
            this.Clickable = true;
            this.mScaleDetector = new ScaleGestureDetector(activity, new ScaleListener(this));
            this.mGestureDetector = new GestureDetector(activity, new TapListener(this));
			// Zero-alpha background so the field is invisible while still taking focus and
			// keyboard text.
			this.hiddenInput = new EditText(activity)
			{
				Text = string.Empty,
				Background = new Android.Graphics.Drawables.ColorDrawable(new Android.Graphics.Color(0, 0, 0, 0))
			};

            // Setting Text to empty raises TextChanged again. While this is false that nested call
            // returns early, so the clearing is not forwarded. For example, typing "a" forwards
            // "a", then the empty text is ignored.
            var handle = true;
			this.hiddenInput.TextChanged += (sender, e) =>
			{
			    if (!handle)
				    return;

                // The field is emptied after each forwarded change, so this is normally only what
                // was typed since the last change.
                OnInsertHandler(e.Text.ToString());
			    handle = false;
                this.hiddenInput.Text = "";
                handle = true;
			};
            
			this.hiddenInput.KeyPress += (sender, e) =>
			{
				// The command keys below are consumed; every other key goes on to the text field,
				// which types its character, or, for Back, on to the activity.
				e.Handled = e.KeyCode == Android.Views.Keycode.Del || e.KeyCode == Android.Views.Keycode.Enter
					|| e.KeyCode == Android.Views.Keycode.DpadLeft || e.KeyCode == Android.Views.Keycode.DpadRight
					|| e.KeyCode == Android.Views.Keycode.DpadUp || e.KeyCode == Android.Views.Keycode.DpadDown;
				// Handled is set above before this check, so both the down and up events of a
				// command key are consumed, but only Down forwards it; one press gives one
				// command.
				if (e.Event.Action != KeyEventActions.Down)
					return;

				// Commands use the same insert callback as typed text, so the receiver must tell
				// the words "BACK", "LEFT" and the rest from text.
				if (e.KeyCode == Android.Views.Keycode.Del)
					this.OnInsertHandler("BACK");
				if (e.KeyCode == Android.Views.Keycode.DpadLeft)
					this.OnInsertHandler("LEFT");
				if (e.KeyCode == Android.Views.Keycode.DpadRight)
					this.OnInsertHandler("RIGHT");
				if (e.KeyCode == Android.Views.Keycode.DpadUp)
					this.OnInsertHandler("UP");
				if (e.KeyCode == Android.Views.Keycode.DpadDown)
					this.OnInsertHandler("DOWN");
				if (e.KeyCode == Android.Views.Keycode.Enter)
					this.OnInsertHandler("ENTER");
			};
            // Added to the main container, not to this view, so it lives beside the sheet in the
            // layout.
            mainContainer.AddView(this.hiddenInput);
        }

        protected override void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
            // Moves focus to the hidden field whenever the sheet becomes visible so that key
            // presses reach its handlers.
            if (visibility == ViewStates.Visible)
                this.hiddenInput.RequestFocus();

            base.OnVisibilityChanged(changedView, visibility);
        }

        public override void Invalidate()
        {
            // Posting lets any thread call this; the redraw then happens later on the captured
            // context.
            InvokeHelper.Invoke(() =>
            {
                base.Invalidate();
            });
        }

        [Obsolete("Deprecated in Java")]
        public override void Invalidate(int l, int t, int r, int b)
        {
			InvokeHelper.Invoke(() =>
			{
				base.Invalidate(l, t, r, b);
			});
		}

        [Obsolete("Deprecated in Java")]
        public override void Invalidate(Rect dirty)
        {
			InvokeHelper.Invoke(() =>
			{
				base.Invalidate(dirty);
			});
        }

        public virtual void Invalidate(Rectangle rect)
        {
			InvokeHelper.Invoke(() =>
			{
				// Rectangle Right and Bottom include the size: (10,20,30,40) becomes l=10, t=20,
				// r=40, b=60.
				base.Invalidate(rect.Left, rect.Top, rect.Right, rect.Bottom);
			});
		}

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // Clip bounds become x, y, width and height, so the drawer is told which region it is
            // painting.
            drawer.Paint(new AndroidGraphics(canvas), new RectangleF(canvas.ClipBounds.Left, canvas.ClipBounds.Top, canvas.ClipBounds.Width(), canvas.ClipBounds.Height()));
        }

        /// <summary>
        /// Always returns true so the view keeps getting the rest of each gesture. Only exact Down
        /// and Up actions become mouse events; moves reach only the detectors.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            this.OnGotFocusHandler(new EventArgs());

            if (e.Action == MotionEventActions.Down)
                this.OnMouseDownHandler(MouseInputButtons.LeftKey, e.GetX(), e.GetY(), 0);
            else if (e.Action == MotionEventActions.Up)
                this.OnMouseUpHandler(MouseInputButtons.LeftKey, e.GetX(), e.GetY(), 0);

            this.mScaleDetector.OnTouchEvent(e);
            this.mGestureDetector.OnTouchEvent(e);

            return true;
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            if (this.OnResizeHandler != null)
                this.OnResizeHandler(new Size(w, h));
            base.OnSizeChanged(w, h, oldw, oldh);
        }

        /// <summary>
        /// Does nothing when the activity reports no keyboard support.
        /// </summary>
        public void ShowKeyboard()
        {
            if (!this.activity.IsKeyboardSupported)
                return;

            this.RequestFocus();

            var imm = Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // Toggle is used only when the show request fails, so the keyboard appears even when
            // ShowSoftInput alone has no effect.
            if (!imm.ShowSoftInput(this, Android.Views.InputMethods.ShowFlags.Forced))
                imm.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
        }

		public void HideKeyboard()
		{
            var imm = Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            imm.HideSoftInputFromWindow(this.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
		}

        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            // A Null input type tells the input method that this view has no text content type.
            outAttrs.InputType = Android.Text.InputTypes.Null;
            return base.OnCreateInputConnection(outAttrs);
        }

        /// <summary>
        /// Sends count down/up pairs, each carrying count, then redraws and shows the keyboard
        /// once. With count 2, four calls are made, each with count 2.
        /// </summary>
        public void DoClick(float x, float y, int count)
        {
            for(int i = 0; i < count; i++)
			{
				this.OnMouseDownHandler(MouseInputButtons.LeftKey, x, y, count);
				this.OnMouseUpHandler(MouseInputButtons.LeftKey, x, y, count);
			}

			this.Invalidate();
			this.ShowKeyboard();
		}

        /// <summary>
        /// Subtracts the view's screen origin: with the view at (0,200), raw (50,260) becomes
        /// (50,60).
        /// </summary>
        public PointF GetLocation(float x, float y)
        {
            var location = new int[2];
            this.GetLocationOnScreen(location);
            return new PointF(x - location[0], y - location[1]);
        }

        private class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
        {
            private readonly AndroidSheet view;

            public ScaleListener(AndroidSheet view)
            {
                this.view = view;
            }

            public override bool OnScale(ScaleGestureDetector detector)
            {
                // The detector's focus point is used as given, without GetLocation.
                var location = new PointF(detector.FocusX, detector.FocusY);

                if (this.view.OnZoomEvent != null)
                    this.view.OnZoomEvent(detector.ScaleFactor, location.X, location.Y, new SizeF(this.view.Width, this.view.Height), false);
                return true;
            }
        }

        private class TapListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly AndroidSheet view;
            private bool menuOpened;

            public TapListener(AndroidSheet view)
            {
                this.view = view;
            }

            public override bool OnSingleTapConfirmed(MotionEvent e)
            {
                // While menuOpened is set, the next confirmed single tap only clears it and is not
                // turned into a click.
                if (this.menuOpened)
                {
                    this.menuOpened = false;
                    return false;
                }

                var point = this.view.GetLocation(e.RawX, e.RawY);
                this.view.DoClick(point.X, point.Y, 1);

                return true;
            }

            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                // e1 is the gesture's first down event, so the point is where the drag began; the
                // distances are the change since the previous scroll callback.
                var point = this.view.GetLocation(e1.RawX, e1.RawY);

                if (view.OnMoveHandler != null)
                {
					var moveResult = this.view.OnMoveHandler(point, distanceX, distanceY);
					// A resize result returns before the redraw and keyboard hiding below.
					if (moveResult == TouchSelectionType.MovingResizeLeft || moveResult == TouchSelectionType.MovingResizeRight)
						return false;
				}
                // Any other scroll, or one with no move handler, redraws and hides the keyboard.
                this.view.Invalidate();
                this.view.HideKeyboard();

                return true;
            }

            public override bool OnDoubleTap(MotionEvent e)
            {
                var point = this.view.GetLocation(e.RawX, e.RawY);
                if (this.view.OnDoubleTapEvent != null)
                    this.view.OnDoubleTapEvent(point);

                return base.OnDoubleTap(e);
            }

            public override void OnLongPress(MotionEvent e)
            {
                var point = this.view.GetLocation(e.RawX, e.RawY);
                if (this.view.OnLongPressEvent != null)
                    this.view.OnLongPressEvent(point);

                // Callbacks run before the base handlers, whose results do not change the point
                // that was reported.
                base.OnLongPress(e);
            }
        }
    }

    public delegate void OnGotFocusDelegate(EventArgs e);
    public delegate void OnInsertDelegate(string value);
    public delegate void OnKeyPressDelegate(KeyPressEventOptions e);
}
