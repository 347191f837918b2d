/*
 * A typed text field for the submission screen, with a title, a character limit, a pixel width
 * limit and a line count. It stays inert until Enable. A click starts editing and registers the
 * box as Submit.FocusedTextBox. Update then turns newly pressed keys, plus held-key repeats, into
 * HandleKey calls. HandleKey maps each key to a character and appends it through SetData. SetData
 * word-wraps the candidate text with GetLineChop and accepts it only if it fits, then caches two
 * display strings that Render alternates to blink a cursor.
 */
using Monocle;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TowerFall.Editor
{
    public class SubmitTextBox : EditorUI
    {
        private const int PAD = 20;
        /// <summary>
        /// Both repeat values count down by Engine.TimeMult. A held key first waits 20 units, then
        /// repeats once each unit.
        /// </summary>
        private const int REPEAT_START = 20;
        private const int REPEAT_TICK = 1;

        private Text title, text;
        private string data;
        private int maxWidth, maxChars, lines;

        private Action<string> onChange;
        
        private bool editing, interval;
        /// <summary>
        /// drawA is the wrapped text alone, and drawB is the same text with a trailing "_" cursor.
        /// </summary>
        private string drawA, drawB;

        /// <summary>
        /// This holds the key that started the current hold. It is null when no key is repeating.
        /// </summary>
        private Keys? repeatKey;
        private float repeatCounter;

        public SubmitTextBox(Vector2 position, string title, string startText, int maxWidth, int maxChars, int lines, Action<string> onChange)
            : base(position, maxWidth + PAD, 40, (maxWidth + PAD) / -2, -PAD)
        {
            this.onChange = onChange;
            this.maxWidth = maxWidth;
            this.maxChars = maxChars;
            this.lines = lines;
            // The title is placed 32 pixels above Position, just above the box's top edge.
            this.title = new Text(TFGame.OpenSansFont, title, new Vector2(-maxWidth / 2 + 10, -32), Text.HorizontalAlign.Left, Text.VerticalAlign.Center);
            this.title.Color = Color.Gray * 0.5f;
            Add(this.title);

            // Lifting the text by half a line makes a single line sit near Position's height.
            Vector2 pos = new Vector2(maxWidth / -2, TFGame.OpenSansFont.LineSpacing / -2);
            text = new Text(TFGame.OpenSansFont, "", pos, Text.HorizontalAlign.Left, Text.VerticalAlign.Top);
            Add(text);
            
            // The starting text is set without calling onChange, and is dropped if it does not
            // fit.
            SetData(startText, false);

            // Multi-line boxes grow to hold every line plus a 10-pixel margin. Render repeats the
            // same height.
            if (lines > 1)
                Collider.Height = TFGame.OpenSansFont.LineSpacing * lines + 10;
            // The box is left non-collidable until Enable, so it cannot be hovered or clicked
            // before then.
            Collidable = false;
        }

        public void Enable(string text)
        {
            this.title.Color = Color.White;
            Collidable = true;
            // The text is replaced without firing onChange. Text that is too long or too wide is
            // ignored, and the previous data stays.
            SetData(text, false);
        }

        public override void Update()
        {
            base.Update();
            if (Scene.OnInterval(15))
                interval = !interval;

            // Holding Ctrl, or not editing, suspends all typing and cancels any repeat.
            if (!EditorBase.Ctrl && editing)
            {
                // Repeat Key
                if (repeatKey != null)
                {
                    if (MInput.Keyboard.Check((Keys)repeatKey))
                    {
                        // The counter runs down only while the key is still held. Releasing the
                        // key clears repeatKey so that a later press starts a fresh delay.
                        repeatCounter -= Engine.TimeMult;
                        if (repeatCounter <= 0)
                        {
                            repeatCounter = REPEAT_TICK;
                            HandleKey((Keys)repeatKey);
                        }
                    }
                    else
                        repeatKey = null;
                }

                // Handle Keys
                if (editing)
                {
                    // Only keys that were up in the previous frame count as new presses. Held keys
                    // come through the repeat path above instead.
                    foreach (var key in MInput.Keyboard.CurrentState.GetPressedKeys())
                        if (MInput.Keyboard.PreviousState[key] == KeyState.Up)
                            HandleKey(key);
                }
            }
            else
                repeatKey = null;
        }

        private void HandleKey(Keys key)
        {
            // Only the first key of a hold becomes the repeat key. The repeat path calls back in
            // with repeatKey already set, so it keeps the short REPEAT_TICK instead of resetting
            // to REPEAT_START.
            if (repeatKey == null)
            {
                repeatKey = key;
                repeatCounter = REPEAT_START;
            }

            string add = null;

            switch (key)
            {
                case Keys.Space:
                    add = " ";
                    break;
                case Keys.Back:
                    if (data.Length > 0)
                    {
                        Sounds.ed_blockErase.Play(160, 1);
                        // A typed Enter adds Environment.NewLine, so a trailing "\r\n" pair is
                        // erased as one step.
                        if (data.EndsWith("\r\n"))
                            SetData(data.Substring(0, data.Length - 2));
                        else
                            SetData(data.Substring(0, data.Length - 1));
                    }
                    // Backspace returns here, so it never reaches the append step and its tick
                    // sound below.
                    return;
                case Keys.Enter:
                    // In a single-line box, Enter ends editing and clears the focus instead of
                    // adding a line.
                    if (lines == 1)
                    {
                        editing = false;
                        Submit.FocusedTextBox = null;
                    }
                    else
                        add = System.Environment.NewLine;
                    break;

                // Puncuations
                case Keys.OemPlus:
                    if (EditorBase.Shift)
                        add = "+";
                    else
                        add = "=";
                    break;
                case Keys.OemMinus:
                    if (EditorBase.Shift)
                        add = "_";
                    else
                        add = "-";
                    break;
                case Keys.OemQuestion:
                    if (EditorBase.Shift)
                        add = "?";
                    else
                        add = "/";
                    break;
                case Keys.OemPeriod:
                    if (EditorBase.Shift)
                        add = ">";
                    else
                        add = ".";
                    break;
                case Keys.OemComma:
                    if (EditorBase.Shift)
                        add = "<";
                    else
                        add = ",";
                    break;

                // Numbers
                case Keys.D0:
                    if (EditorBase.Shift)
                        add = ")";
                    else
                        add = "0";
                    break;
                case Keys.D1:
                    if (EditorBase.Shift)
                        add = "!";
                    else
                        add = "1";
                    break;
                case Keys.D2:
                    if (EditorBase.Shift)
                        add = "@";
                    else
                        add = "2";
                    break;
                case Keys.D3:
                    if (EditorBase.Shift)
                        add = "#";
                    else
                        add = "3";
                    break;
                case Keys.D4:
                    if (EditorBase.Shift)
                        add = "$";
                    else
                        add = "4";
                    break;
                case Keys.D5:
                    if (EditorBase.Shift)
                        add = "%";
                    else
                        add = "5";
                    break;
                case Keys.D6:
                    if (EditorBase.Shift)
                        add = "^";
                    else
                        add = "6";
                    break;
                case Keys.D7:
                    if (EditorBase.Shift)
                        add = "&";
                    else
                        add = "7";
                    break;
                case Keys.D8:
                    if (EditorBase.Shift)
                        add = "*";
                    else
                        add = "8";
                    break;
                case Keys.D9:
                    if (EditorBase.Shift)
                        add = "(";
                    else
                        add = "9";
                    break;

                default:
                    // Keys.A to Keys.Z have names that are the single capital letter. Shift keeps
                    // the capital, and otherwise the letter is lowered.
                    if (key >= Keys.A && key <= Keys.Z)
                    {
                        if (EditorBase.Shift)
                            add = key.ToString();
                        else
                            add = key.ToString().ToLowerInvariant();
                    }
                    break;
            }

            if (add != null)
            {
                // Text is only ever added at the end. SetData silently rejects a result that is
                // too long or too wide, and the tick below plays in either case.
                var to = data + add;
                SetData(to);
                EditorBase.SFXTick();
            }
        }

        private void SetData(string to, bool changed = true)
        {
            // The maxChars limit counts every character, including both characters of a "\r\n"
            // pair.
            if (to.Length > maxChars)
                return;

            var str = to.Substring(0);
            var drawLines = new System.Collections.Generic.List<string>();
            // This chops up to lines-1 wrapped lines off the front, skipping empty results.
            // Whatever remains must then fit on the last line.
            for (int i = 0; i < lines - 1; i ++)
            {
                bool add;
                var line = GetLineChop(ref str, out add);
                if (add)
                    drawLines.Add(line);
            }
                
            if (str.Length > 0)
                drawLines.Add(str);

            // The text is accepted only if the leftover part fits the width and holds no further
            // newline, meaning all of it fits in the available lines. Otherwise data and the
            // display strings stay unchanged.
            if (Measure(str) <= maxWidth && !str.Contains('\n'))
            {
                data = to;
                drawA = string.Join("\n", drawLines);
                // After a trailing newline, the cursor is drawn on the new empty line.
                if (to.Length > 0 && to[to.Length - 1] == '\n')
                    drawB = drawA + "\n_";
                else
                    drawB = drawA + "_";
                
                if (changed)
                    onChange(data);
            }
        }

        private float Measure(string str)
        {
            return TFGame.OpenSansFont.MeasureString(str).X;
        }

        /// <summary>
        /// This removes one display line from the front of from and returns it. An explicit newline
        /// wins if the text before it fits. Otherwise the whole rest is used if it fits. If not,
        /// the line is cut back at spaces until it fits, and the space is consumed. For example,
        /// with a width that fits "hello wor", the input "hello world" returns "hello" and leaves
        /// "world". add is false only for empty input.
        /// </summary>
        private string GetLineChop(ref string from, out bool add)
        {
            if (from.Length == 0)
            {
                add = false;
                from = "";
                return "";
            }
            add = true;

            string str;
            if (from.Contains('\n'))
            {
                str = from.Substring(0, from.IndexOf('\n'));
                if (Measure(str) <= maxWidth)
                {
                    from = from.Substring(from.IndexOf('\n') + 1);
                    return str;
                }
            }

            if (Measure(from) <= maxWidth)
            {
                str = from.Substring(0);
                from = "";
                return str;
            }

            str = from.Substring(0);
            int length = 0;
            while (Measure(str) > maxWidth)
            {
                int last = str.LastIndexOf(' ');
                // If there is no space after the first character, word wrapping gives up, and the
                // hard cut below takes over.
                if (last <= 0)
                    break;
                str = str.Substring(0, last);
                length = str.Length + 1;
            }
            if (str == "" || Measure(str) > maxWidth)
            {
                str = from.Substring(0);
                // This is the hard break: characters are dropped from the end until the line fits,
                // and none of them is consumed as a separator.
                while (Measure(str) > maxWidth)
                    str = str.Substring(0, str.Length - 1);
                length = str.Length;
            }
            from = from.Substring(length);
            return str;
        }

        public override void UnFocusTextBox()
        {
            editing = false;
        }

        public override void Render()
        {
            float width = maxWidth + PAD;
            float height = 40;
            float add = 0;
            // The height must match the collider height set in the constructor.
            if (lines > 1)
                height = TFGame.OpenSansFont.LineSpacing * lines + 10;

            Color color;
            if (!Collidable)
                color = Color.Gray * 0.2f;
            else if (editing)
            {
                if (interval)
                    color = EditorScene.SelectedColor * 0.5f;
                else
                    color = EditorScene.SelectedColor * 0.45f;
            }
            else if (Hovered)
            {
                color = Color.White * 0.35f;
                // A hovered box grows by 4 pixels, centred on the same spot.
                add = 4;
            }
            else
                color = Color.White * 0.2f;
            Draw.Rect(X - (width + add) / 2, Y - PAD - add / 2, width + add, height + add, color);

            // While editing, the cursor string is shown on every other interval, which makes the
            // "_" blink.
            if (interval || !editing)
                text.DrawText = drawA;
            else
                text.DrawText = drawB;

            base.Render();
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            // A click only starts editing. The box stays in editing until Enter in a single-line
            // box or UnFocusTextBox.
            if (!editing)
            {
                editing = true;
                Submit.FocusedTextBox = this;
            }
        }
    }
}
