/*
 * Defines a layout item that runs a dictionary through the base class's transform and consume
 * steps, returning the same dictionary it was given.
 */
using System.Collections.Generic;

namespace App.Layout
{
	internal class DictionaryTransform : LayoutItem
	{
		public  DictionaryTransform()
		{
		}

		public  DictionaryTransform(string name)
			: base(name)
		{
		}

		public override System.Collections.Generic.Dictionary<object, object> Transform(System.Collections.Generic.Dictionary<object, object> values)
		{
			base.Transform(values);
			// The base call's result is ignored, so callers always get back their own dictionary
			// instance.
			return values;
		}

		public override void Consume(System.Collections.Generic.Dictionary<object, object> values)
		{
			base.Consume(values);
		}
	}
}
