/*
 * A dropdown built from a toggle button and a list of option buttons, both adopted as children,
 * with the list hidden at first. Setting options rebuilds the list's buttons, recomputes the
 * list's bounds from the stored directions, then checks the selection again against the new
 * options. Clicking the toggle shows or hides the list. Clicking an option hides the list and runs
 * that option's handler, and the option becomes selected only if the handler returns true. A press
 * outside folds an open list, and the toggle's label shows the prefix alone while unfolded or when
 * nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Clunky
{
    public class GUIDropdown : GUIElement
    {
        /// <summary>
        /// One entry in the list; its label becomes the text of its list button, and the option
        /// itself is that button's context.
        /// </summary>
        public class Option
        {
            public Option(string l, OnClickDelegate ocd)
            {
                label = l;
                clickHandler = ocd;
            }

            /// <summary>
            /// Set by SetOptionsAndSelected; OnClickOption reaches the dropdown only through this,
            /// so an option must pass through SetOptions before it is clicked.
            /// </summary>
            public GUIDropdown parentDrop;
            public string label = "";
            public OnClickDelegate clickHandler;
            public object context;
            public GetStringDelegate getDetailsHandler;
            /// <summary>
            /// Null counts as enabled; when it returns false, a click is ignored and the list stays
            /// open.
            /// </summary>
            public GetBoolDelegate isEnabledHandler;

            /// <summary>
            /// Returning true makes the clicked option the selection.
            /// </summary>
            public delegate bool OnClickDelegate(Option clickedOp);
        }

        public GUIButton butt;
        public GUIList scrollList;

        // after creation, normalized directional vector unless it doesn't matter
        public enum ExtendDirection
        {
            Right,
            Up,
            Left,
            Down
        }

        /// <summary>
        /// Which side of the button the list starts on; extendDirection is the way it then grows as
        /// options are added.
        /// </summary>
        ExtendDirection firstExtendDirection = ExtendDirection.Down;
        ExtendDirection extendDirection = ExtendDirection.Down;
        string prefix = "";

        List<Option> options = new List<Option>();
        Option selectedOption;

        public GUIDropdown(string _prefix)
        {
            prefix = _prefix;

            butt = new GUIButton(prefix, OnClickUnfold, this);
            scrollList = new GUIList();

            // default
            scrollList.LocalBounds = new FloatRectangle(-2, 0, 2, 1);
            scrollList.align = GUIList.LayoutAlign.LeftToRight;
            scrollList.Hide();

            Adopt(butt);
            Adopt(scrollList);
        }

        public void SetExtendDirection(ExtendDirection firstDir, ExtendDirection dir)
        {
            firstExtendDirection = firstDir;
            extendDirection = dir;

            // Starts as one unit cell the size of the dropdown, moved one cell away from the
            // button toward firstDir, so Down gives (0,1)-(1,2).
            FloatRectangle listBounds = new FloatRectangle(0, 0, 1, 1);

            switch (firstDir)
            {
                case ExtendDirection.Right:
                    listBounds.Offset(new Vector2(1, 0));
                    break;
                case ExtendDirection.Left:
                    listBounds.Offset(new Vector2(-1, 0));
                    break;
                case ExtendDirection.Down:
                    listBounds.Offset(new Vector2(0, 1));
                    break;
                case ExtendDirection.Up:
                    listBounds.Offset(new Vector2(0, -1));
                    break;
            }

            switch (dir)
            {
                case ExtendDirection.Right:
                    {
                        int numberToMakeSquare = 5;
                        // Horizontal lists grow one unit per option up to five, then stay five
                        // wide: 3 options give width 3, and 8 options give 5/8 * 8 = 5. With no
                        // options the width is 0.
                        float ratio = options.Count > 0 ? (float)numberToMakeSquare / (float)options.Count : 1;
                        if (ratio > 1)
                            ratio = 1;

                        scrollList.align = GUIList.LayoutAlign.LeftToRight;
                        listBounds.corner1.X = listBounds.corner0.X + ratio * options.Count;
                    }
                    break;
                case ExtendDirection.Left:
                    {
                        int numberToMakeSquare = 5;
                        float ratio = options.Count > 0 ? (float)numberToMakeSquare / (float)options.Count : 1;
                        if (ratio > 1)
                            ratio = 1;

                        scrollList.align = GUIList.LayoutAlign.LeftToRight;
                        listBounds.corner0.X = listBounds.corner1.X - ratio * options.Count;
                    }
                    break;
                case ExtendDirection.Down:
                    {
                        float ratio = 1;

                        scrollList.align = GUIList.LayoutAlign.TopToBottom;
                        // Vertical lists grow one full unit per option with no cap, and with no
                        // options they have zero height.
                        listBounds.corner1.Y = listBounds.corner0.Y + ratio * options.Count;
                    }
                    break;
                case ExtendDirection.Up:
                    {
                        float ratio = 1;

                        scrollList.align = GUIList.LayoutAlign.TopToBottom;
                        listBounds.corner0.Y = listBounds.corner1.Y - ratio * options.Count;
                    }
                    break;
            }

            scrollList.LocalBounds = listBounds;
        }

        public List<Option> Options
        {
            get
            {
                // A new list is returned, so adding or removing entries does not touch the
                // dropdown, but the Option objects are shared.
                return new List<Option>(options);
            }
        }

        public Option SelectedOption
        {
            get
            {
                return selectedOption;
            }
        }

        public bool IsUnfolded
        {
            get
            {
                return scrollList.IsShown;
            }
        }

        // just an alias for 'set options but keep selected'
        public void SetOptions(List<Option> ops)
        {
            SetOptionsAndSelected(ops, selectedOption);
        }

        public void SetOptionsAndSelected(List<Option> ops, Option selectedOp)
        {
            // The caller's list itself is stored, not copied.
            options = ops;

            scrollList.ForceDisownAll();

            foreach (var op in options)
            {
                op.parentDrop = this;
                GUIButton b = new GUIButton(op.label, OnClickOption, op);
                scrollList.Adopt(b);
            }

            // Must run after options is assigned, since the list's length depends on
            // options.Count.
            SetExtendDirection(firstExtendDirection, extendDirection); // set again to get correct scrollbar size and pos

            // A previous selection that is missing from the new list ends up cleared here.
            SetSelectedOption(selectedOp);

        }

        public void SetSelectedOption(Option op)
        {
            // Only members of the current options can be selected, and anything else clears the
            // selection.
            if (op == null || !options.Contains(op))
                selectedOption = null;
            else
                selectedOption = op;

            RefreshButtonText();
        }

        public void RefreshButtonText()
        {
            if (selectedOption == null)
            {
                butt.Label = prefix;
            }
            else
            {
                if (scrollList.IsShown)
                    butt.Label = prefix;
                else
                    butt.Label = prefix + selectedOption.label;
            }
        }

        /// <summary>
        /// The context is the dropdown itself, passed when the toggle button was made in the
        /// constructor.
        /// </summary>
        public static void OnClickUnfold(ButtonInternal b)
        {
            GUIDropdown drop = b.context as GUIDropdown;
            if (drop.scrollList.IsShown)
                drop.scrollList.Hide();
            else
                drop.scrollList.Show();
            drop.RefreshButtonText();
        }

        public static void OnClickOption(ButtonInternal b)
        {
            Option op = b.context as Option;

            if (op.isEnabledHandler == null || op.isEnabledHandler())
            {
                // The list is hidden before the handler runs, so the handler sees a folded
                // dropdown.
                op.parentDrop.scrollList.Hide();
                bool shouldSetAsSelected = op.clickHandler(op);

                if (shouldSetAsSelected)
                    op.parentDrop.SetSelectedOption(op);
            }
        }

        /// <summary>
        /// Reached when the left button is pressed while neither this element nor a child takes the
        /// mouse, so an open list folds and the label goes back to showing the selection.
        /// </summary>
        protected override void OnPressElsewhere()
        {
            if (scrollList.IsShown)
            {
                scrollList.Hide();
                RefreshButtonText();
            }
        }
    }
}
