using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace App.Layout
{
    class TimedRegion : RectItem
    {
        public bool Enabled;

        public TimedRegion() :
            base()
        {
            this.Enabled = (ConstantTable.GetInt(12644) != 0);
        }

        public TimedRegion(string input, Rect inputRect, bool inputFitText) :
            base(input, inputRect)
        {
            this.Enabled = inputFitText;
        }

        #region helper functions

        public bool IsRecentlyActive()
        {
            if (InstanceHolder123.Invoke(InstanceHolder08.Invoke(ref bounds) - 
                ConstantTable.GetValue(12592)) < ConstantTable.GetValue(12600))
            {

                return (ConstantTable.GetInt(12608) != 0);
            } else
            {
                return (ConstantTable.GetInt(12612) != 0);
            }
        }

        public bool IsRecentlyDismissed()
        {
            if (InstanceHolder123.Invoke(Holder39.Invoke(ref bounds) -
                ConstantTable.GetValue(12616)) < ConstantTable.GetValue(12624))
            {
                return (ConstantTable.GetInt(12632) != 0);
            } else
            {
                return (ConstantTable.GetInt(12636) != 0);
            }
        }

        public bool IsShowing()
        {
            // When recently active, the dismissed check never runs.
            if (IsRecentlyActive())
            {
                return (ConstantTable.GetInt(12640) != 0);
            } else
            {
                return IsRecentlyDismissed();
            }
        }

        #endregion

        #region custom serialization
        public override Dictionary<object, object> SaveState(Dictionary<object, object> state)
        {
            base.SaveState(state);
            // Uses the same key that LoadState reads, and stores Enabled boxed as a bool.
            SingletonHolder26.Invoke(state,
                StringTable.GetString(25401),
                (object)Enabled);

            return state;

        }

        public override void LoadState(Dictionary<object, object> state)
        {
            base.LoadState(state);

            // Enabled changes only when this check passes; otherwise it keeps the value its
            // constructor set.
            if (InstanceHolder022.Invoke(state, StringTable.GetString(25401)))
            {
                // The unboxing cast throws unless the stored value is a boxed bool, so it must
                // match what SaveState writes under this key.
                Enabled = (bool)ServiceHolder123.Invoke(state, StringTable.GetString(25401));
            }
        }

        #endregion
    }
}
