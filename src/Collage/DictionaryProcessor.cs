/*
 * Subclasses PictureItem without adding state; both constructors and both state methods defer
 * entirely to the base class.
 */
using System.Collections.Generic;

namespace Collage
{
	internal class DictionaryProcessor : PictureItem
	{
		public DictionaryProcessor()
		{
		}

		public DictionaryProcessor(string value) : base(value)
		{
		}

		public override Dictionary<object, object> WriteState(Dictionary<object, object> state)
		{
			base.WriteState(state);
			// Returns the caller's own dictionary object; the base call's return value is not
			// used.
			return state;
		}

		public override void ReadState(Dictionary<object, object> state)
		{
			base.ReadState(state);
		}
	}
}
