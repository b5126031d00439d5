/*
 * Gives GridCollage a Position subtype it can cast its cells to, adding no state of its own;
 * constructors and property reading and writing all forward to Position.
 */
using System.Collections.Generic;

namespace BrineRex.Classes.Model
{
    internal class GridPosition : Position
    {
        public GridPosition()
            : base()
        {
        }

        public GridPosition(string pic)
            : base(pic)
        {
        }



        public override Dictionary<object, object> addMyPropertiesTo(Dictionary<object, object> dict)
        {
            base.addMyPropertiesTo(dict);
            return dict;
        }

        public override void setMyPropertiesFrom(Dictionary<object, object> dict)
        {
            base.setMyPropertiesFrom(dict);
        }
    }
}
