/*
 * Extends MosaicPosition with a center flag marking the middle tile of a center-frame collage,
 * which findNextIndexToSplit never splits; the flag is saved and read under "cisposcen" after the
 * base properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace BrineRex.Classes.Model
{
    class CenterPosition : MosaicPosition
    {
        public Boolean center;

        public CenterPosition()
            : base()
        {
        }

        public CenterPosition(String pic, Rect pr, Boolean c)
            : base(pic, pr)
        {
            center = c;
        }

        public override Dictionary<Object, Object> addMyPropertiesTo(Dictionary<Object, Object> dict)
        {
            base.addMyPropertiesTo(dict);
            dict.Add("cisposcen", center);
            return dict;
        }

        public override void setMyPropertiesFrom(Dictionary<Object, Object> dict)
        {
            base.setMyPropertiesFrom(dict);
            // Without the key, center keeps its default of false.
            if (dict.ContainsKey("cisposcen")) center = (Boolean)dict["cisposcen"];
        }

    }//end of class CenterPosition
}
