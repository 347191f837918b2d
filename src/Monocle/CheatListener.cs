/*
 * Turns per-frame input checks into a character buffer and fires a registered action once when a
 * code appears in that buffer. AddInput and AddCheat fill the lists. Each Update appends one
 * character for every checker that returns true, trims the buffer, then matches it against the
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class CheatListener : Entity
    {
        public string Input;
        private List<Tuple<char, Func<bool>>> inputs;
        private List<Tuple<string, Action>> cheats;
        private int maxInput;

        public CheatListener()
            : base()
        {
            Visible = false;
            Input = "";
            inputs = new List<Tuple<char, Func<bool>>>();
            cheats = new List<Tuple<string, Action>>();
        }

        public override void Update()
        {
            var any = false;
            foreach (var input in inputs)
            {
                if (input.Item2())
                {
                    Input += input.Item1;
                    any = true;
                }
            }
            if (any)
            {
                // Keeps only the last maxInput characters, where maxInput is the longest code
                // length; with no cheats added, the buffer empties each time.
                if (Input.Length > maxInput)
                    Input = Input.Substring(Input.Length - maxInput);
                foreach (var cheat in cheats)
                {
                    if (Input.Contains(cheat.Item1))
                    {
                        Input = "";
                        if (cheat.Item2 != null)
                            cheat.Item2();
                        // Each code fires only once. The break is needed because removing from the
                        // list would invalidate the foreach.
                        cheats.Remove(cheat);
                        break;
                    }
                }
            }
        }

        public void AddCheat(string code, Action onEntered = null)
        {
            cheats.Add(new Tuple<string, Action>(code, onEntered));
            maxInput = Math.Max(code.Length, maxInput);
        }

        public void AddInput(char id, Func<bool> checker)
        {
            inputs.Add(new Tuple<char, Func<bool>>(id, checker));
        }
    }
}
