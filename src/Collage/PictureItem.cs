/*
 * Holds a picture's file path, an optional placement and two flags, and converts them to and from
 * a dictionary with short string keys. WriteState adds entries to a dictionary the caller
 * supplies, and ToDictionary runs it on a fresh one. Subclasses override WriteState and ReadState
 * and call the base first, so these keys sit beside their own. ReadState expects nested values as
 * Newtonsoft JObject, while WriteState stores plain dictionaries, so written state must pass
 * through JSON serialization before it can be read back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Collage
{
    class PictureItem
    {
        public string PicturePath;
        public ImagePlacement Placement;
        public bool ToFill;
        public bool HidePicker;

        public PictureItem()
        {
            this.PicturePath = null;
            this.Placement = null;
            this.ToFill = false;
            this.HidePicker = false;
        }

        public PictureItem(string picturePath)
        {
            this.PicturePath = picturePath;
            this.Placement = null;
            this.ToFill = false;
            this.HidePicker = false;
        }

        public Dictionary<object, object> ToDictionary()
        {
            Dictionary<object, object> dictionary = new Dictionary<object, object>();
            this.WriteState(dictionary);
            return dictionary;
        }

        /// <summary>
        /// Entries go in with Add, so the dictionary must not already hold any of these keys, or
        /// Dictionary throws ArgumentException. The "panz" key is the one exception: it is removed
        /// when there is no placement. An empty or whitespace-only path is left out, which
        /// ReadState turns back into null.
        /// </summary>
        public virtual Dictionary<object, object> WriteState(Dictionary<object, object> state)
        {
            if (!this.IsPathEmpty())
            {
                state.Add("pppath", this.PicturePath);
            }
            if (this.Placement != null)
            {
                state.Add("panz", GeometryHelper.PlacementToDictionary(this.Placement));
            }
            else
            {
                state.Remove("panz");
            }
            state.Add("ppptofill", this.ToFill);
            state.Add("ppphidepicker", this.HidePicker);
            state.Add("psipk", "psipkv");
            return state;
        }

        /// <summary>
        /// Every field is reset, so a missing key gives null or false instead of keeping the old
        /// value.
        /// </summary>
        public virtual void ReadState(Dictionary<object, object> state)
        {
            if (state.ContainsKey("pppath"))
            {
                this.PicturePath = (string)state["pppath"];
            }
            else
            {
                this.PicturePath = null;
            }
            if (state.ContainsKey("panz"))
            {
                this.Placement = GeometryHelper.PlacementFromDictionary(((JObject)state["panz"]).ToObject<Dictionary<object, object>>());
            }
            else
            {
                this.Placement = null;
            }
            if (state.ContainsKey("ppptofill"))
            {
                this.ToFill = (bool)state["ppptofill"];
            }
            else
            {
                this.ToFill = false;
            }
            if (state.ContainsKey("ppphidepicker"))
            {
                this.HidePicker = (bool)state["ppphidepicker"];
                return;
            }
            this.HidePicker = false;
        }

        /// <summary>
        /// Null, empty and whitespace-only paths all count as empty.
        /// </summary>
        public bool IsPathEmpty()
        {
            return this.PicturePath == null || this.PicturePath.Trim().Length <= 0;
        }
    }
}
