/*
 * Keeps one copy of button states for each update loop enabled in an UpdateLoopSetting, so a press
 * seen between two ticks of one loop still registers in the other. SetValue writes every copy at
 * once, and each copy keeps a true press until its own ClearWasTrueThisFrame. SetUpdateLoop picks
 * which copy Current returns.
 */
using System.Collections.Generic;
using Rewired.Config;

namespace Rewired
{
    /// <summary>
    /// A set of button states kept once per update loop that the configuration runs, so a press
    /// seen in one loop is not lost to another. A press stays effective until the loop clears it.
    /// </summary>
    public sealed class ButtonLoopSet
    {
        readonly Values[] _sets;
        readonly UpdateLoopType[] _loops;
        int _current;

        public ButtonLoopSet(UpdateLoopSetting updateLoop, int buttonCount)
        {
            var loops = new List<UpdateLoopType>();
            // Bits 0, 1 and 2 map to Update, FixedUpdate and OnGUI; e.g. a setting of 3 yields
            // Update then FixedUpdate.
            for (int i = 0; i < 3; i++) if (((int)updateLoop & (1 << i)) != 0) loops.Add((UpdateLoopType)i);
            // A setting with none of those bits still gets one set, for Update, so Current always
            // has a set to return.
            if (loops.Count == 0) loops.Add(UpdateLoopType.Update);
            _loops = loops.ToArray();
            _sets = new Values[_loops.Length];
            for (int i = 0; i < _sets.Length; i++) _sets[i] = new Values(buttonCount);
        }

        public int Count { get { return _sets.Length; } }
        public Values this[int index] { get { return _sets[index]; } }
        public Values Current { get { return _sets[_current]; } }

        /// <summary>
        /// A loop that is not configured leaves the current set unchanged.
        /// </summary>
        public void SetUpdateLoop(UpdateLoopType updateLoop)
        {
            for (int i = 0; i < _loops.Length; i++)
            {
                if (_loops[i] == updateLoop) { _current = i; return; }
            }
        }

        public void SetValue(int index, bool value, double timestamp)
        {
            // Every loop's set is written, not only Current.
            for (int i = 0; i < _sets.Length; i++) _sets[i].SetValue(index, value);
        }

        /// <summary>One update loop's button states.</summary>
        public sealed class Values
        {
            public readonly bool[] effectiveValue;
            readonly bool[] _value;
            readonly bool[] _wasTrueThisFrame;

            internal Values(int count)
            {
                effectiveValue = new bool[count];
                _value = new bool[count];
                _wasTrueThisFrame = new bool[count];
            }

            public void SetValue(int index, bool value)
            {
                _value[index] = value;
                if (value) _wasTrueThisFrame[index] = true;
                // Press then release in one frame: SetValue(i, true) latches the press, and
                // SetValue(i, false) still leaves effectiveValue true until ClearWasTrueThisFrame
                // runs.
                effectiveValue[index] = value || _wasTrueThisFrame[index];
            }

            /// <summary>
            /// Drops the latches and falls back to the last raw value, so a button still held stays
            /// effective.
            /// </summary>
            public void ClearWasTrueThisFrame()
            {
                for (int i = 0; i < _value.Length; i++)
                {
                    _wasTrueThisFrame[i] = false;
                    effectiveValue[i] = _value[i];
                }
            }
        }
    }
}
