/*
 * Holds what every collage tile shares: the name of the picture it shows and an optional pan/zoom
 * value. Both are converted to and from a dictionary under "pppath" and "panz", and the virtual
 * add/set pair lets subclasses add their own keys after the base ones.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BrineRex.Classes.Model
{
    class Position
    {
        /// <summary>
        /// the name of the picture that would superimpose
        /// </summary>
        public String picture;
        /// <summary>
        /// the pan and zoom properties to perfect the picture inside this block
        /// </summary>
        public PanZoomPos panZoomValue;

        public Position()
        {
        }

        public Position(String pic)
        {
            picture = pic;
            panZoomValue = null;
        }

        public Dictionary<Object, Object> getJsonDictionary()
        {
            Dictionary<Object, Object> dict = new Dictionary<Object, Object>();
            this.addMyPropertiesTo(dict);
            return dict;
        }

        public virtual Dictionary<Object, Object> addMyPropertiesTo(Dictionary<Object, Object> dict)
        {
            //details
            dict.Add("pppath", picture);
            // A null pan/zoom writes no "panz", so loading that dictionary sets panZoomValue back
            // to null.
            if (panZoomValue != null)
            {
                dict.Add("panz", UtilityFunctions.getJsonDictionaryForPanZoom(panZoomValue));
            }
            else
            {
                dict.Remove("panz");
            }

            return dict;
        }

        public virtual void setMyPropertiesFrom(Dictionary<Object, Object> dict)
        {
            //details
            if (dict.ContainsKey("pppath"))
            {
                picture = (String)dict["pppath"];
            }
            
            if (dict.ContainsKey("panz")) {
                // The "panz" value must be a JObject, as Json.NET parsing produces.
                JObject img = (JObject)dict["panz"];
                this.panZoomValue = UtilityFunctions.getPanZoomFromJsonDictionary(img.ToObject<Dictionary<Object, Object>>());
            }
            else {
                this.panZoomValue = null;
            }
        }

        public Boolean isEmpty()
        {
            // A name made only of whitespace also counts as empty.
            return (picture == null || !(picture.Trim().Length > 0));
        }
    }
}
