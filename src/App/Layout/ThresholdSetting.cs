/*
 * Keeps a numeric threshold for a layout item and carries it through the base item's save and
 * restore, storing it only when it exceeds a table constant and falling back to another constant
 * on restore.
 */
using System.Collections.Generic;
namespace App.Layout
{
    internal class ThresholdSetting : LayoutItem
    {
        /// <summary>
        /// The starting value comes from a different table entry in each constructor.
        /// </summary>
        public double Threshold;
        public ThresholdSetting() : base()
        {
            this.Threshold = ConstantTable.GetDouble(10508);
        }
        public ThresholdSetting(string path)
            : base(path)
        {
            this.Threshold = ConstantTable.GetDouble(10516);
        }
        public override Dictionary<object, object> SaveState(Dictionary<object, object> serviceProvider)
        {
            Dictionary<object, object> e = base.SaveState(serviceProvider);
            // only store values above the minimum
            if (this.Threshold > ConstantTable.GetDouble(10492))
            {
                SingletonHolder26.SetValue(serviceProvider, StringTable.GetString(24939), (object)this.Threshold);
            }
            // return
            return serviceProvider;
        }
        /// <summary>
        /// A threshold SaveState skipped, being at or below the minimum, has no key here, so it
        /// returns as the fallback constant.
        /// </summary>
        public override void RestoreState(Dictionary<object, object> serviceProvider)
        {
            base.RestoreState(serviceProvider);
            // check key
            if (InstanceHolder022.ContainsKey(serviceProvider, StringTable.GetString(24939)))
            {
                this.Threshold = StaticHolder15.ToDouble(ServiceHolder123.GetValue(serviceProvider, StringTable.GetString(24939)));
                // Returning here keeps the fallback from overwriting the restored value.
                return;
            }
            // default value
            this.Threshold = ConstantTable.GetDouble(10500);
        }
    }
}
