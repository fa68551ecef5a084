/*
 * Base for two-way value conversion, with one abstract method per direction.
 */
namespace Worm
{
	public abstract class ValueConverter
	{
		public abstract object ConvertFrom(object value);
		public abstract object ConvertTo(object value);
	}
}
