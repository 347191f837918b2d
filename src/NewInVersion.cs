/*
 * Attribute holding a System.Version built from four integer parts.
 */
using System;

namespace TowerFall
{
	public class NewInVersion : Attribute
	{
		public Version Version;

		public NewInVersion(int major, int minor, int build, int revision)
		{
			this.Version = new Version(major, minor, build, revision);
		}
	}
}
