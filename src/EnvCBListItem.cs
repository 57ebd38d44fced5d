/*
 * Pairs a key with a display value; ToString returns the value, so a list control shows values
 * while the key stays available.
 */
namespace SysFrame
{
	public class EnvCBListItem
	{
		private string _key = string.Empty;
		private string _value = string.Empty;

		public EnvCBListItem(string pKey, string pValue)
		{
			_key = pKey;
			_value = pValue;
		}
		public override string ToString()
		{
			return _value;
		}

		public string Key
		{
			get { return _key; }
			set { _key = value; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

	}
}
