/*
 * Holds one changed property's name with its previous and current text, as produced by
 * TaskHistory.Diffs.
 */
using Worm;

namespace Hydra.Enova
{
	public sealed class Diff
	{
		public string Property { get; }
		public string PrevValue { get; set; }
		public string Value { get; set; }

		public Diff(string property, string prevValue, string value)
		{
			Property = property;
			PrevValue = prevValue;
			Value = value;
		}
	}
}
