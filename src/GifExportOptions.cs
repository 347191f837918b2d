/*
 * Reads the replay GIF export settings once per run from ReplayExport_Config.xml in the save
 * folder, and writes a commented default file when none exists. Frame rate, palette quality and
 * scale are clamped to fixed ranges, and %DOCUMENT% in the save directory is replaced with a
 * platform-specific folder. Any exception while loading falls back to built-in defaults, and
 * callers read the public static fields after Load.
 */
using System;
using System.Xml;
using System.IO;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public static class GifExportOptions
	{
		private static bool Loaded;
		public static string ExportTo;
		public static int Quality;
		public static int FrameRate;
		public static int Scale;

		public static void Load()
		{
			// Loaded is set after both the success and the failure paths, so later calls keep the
			// first result even if the file changes.
			if (!Loaded)
			{
				try
				{
					XmlElement gifOptions = null;
					
					if (File.Exists(Path.Combine(TFGame.OSSaveDir, "ReplayExport_Config.xml")))
					{
						gifOptions = Calc.LoadXML(Path.Combine(TFGame.OSSaveDir, "ReplayExport_Config.xml"))["Replays"];
					}
					else
					{
						// On the run that writes the file, gifOptions stays null, so the values
						// below come from Calc's child readers given no element, and the catch
						// supplies the same defaults if they throw.
						using (StreamWriter writer = new StreamWriter(Path.Combine(TFGame.OSSaveDir, "ReplayExport_Config.xml"), false))
						{
							writer.WriteLine(
								"<Replays>\n\n" +
								"\t<!-- Amount of frames in GIF per second of gameplay -->\n" +
								"\t<!-- 1-60. 15 by default -->\n" +
								"\t<FrameRate>15</FrameRate>\n\n" +
								"\t<!-- Quality of GIF's color palette -->\n" +
								"\t<!-- 1-100. 1 is best quality and 100 is worst. 10 by default -->\n" +
								"\t<Quality>10</Quality>\n\n" +
								"\t<!-- Screen size multiplier -->\n" +
								"\t<!-- At 1x scale the GIF will be 320x240. 2 by default -->\n" +
								"\t<Scale>2</Scale>\n\n" +
								"\t<!-- Where to save the replay files -->\n" +
								"\t<!-- default is: %DOCUMENT%/TowerFall Replays -->\n" +
								"\t<SaveDirectory>%DOCUMENT%/TowerFall Replays</SaveDirectory>\n\n" +
								"</Replays>"
							);
						}
					}

					Quality = Calc.ChildInt(gifOptions, "Quality", 10);
					// Out-of-range values are clamped rather than rejected, so Quality 0 becomes 1
					// and 250 becomes 100.
					Quality = (int)MathHelper.Clamp((float)Quality, 1f, 100f);

					FrameRate = Calc.ChildInt(gifOptions, "FrameRate", 15);
					FrameRate = (int)MathHelper.Clamp((float)FrameRate, 1f, 60f);

					Scale = Calc.ChildInt(gifOptions, "Scale", 2);
					Scale = (int)MathHelper.Clamp((float)Scale, 1f, 10f);
      
					ExportTo = Calc.ChildText(gifOptions, "SaveDirectory", "%DOCUMENT%/TowerFall Replays");
					ExportTo = ExportTo.Replace("%DOCUMENT%", GetDocumentsFolder());
					// Both slash kinds become the platform separator, so "%DOCUMENT%/TowerFall
					// Replays" resolves with the platform's own separator.
					ExportTo = ExportTo.Replace('/', Path.DirectorySeparatorChar);
					ExportTo = ExportTo.Replace('\\', Path.DirectorySeparatorChar);
				}
				catch
				{
					ExportTo = Path.Combine(GetDocumentsFolder(), "TowerFall Replays");
					Quality = 10;
					FrameRate = 15;
					Scale = 2;
				}
				Loaded = true;
			}
		}
		
		private static string GetDocumentsFolder()
		{
			string documentsDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// Linux uses XDG_DATA_HOME/TowerFall, then HOME/.local/share/TowerFall, then the
			// current directory; Mac uses HOME under Library/Application Support; Windows keeps
			// the Personal folder; any other platform throws.
			if (SDL2.SDL.SDL_GetPlatform().Equals("Linux"))
			{
				documentsDir = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
				if (string.IsNullOrEmpty(documentsDir))
				{
					documentsDir = Environment.GetEnvironmentVariable("HOME");
					if(string.IsNullOrEmpty(documentsDir))
					{
						documentsDir = ".";
					}
					else
					{
						documentsDir += "/.local/share/TowerFall";
					}
				}
				else
				{
					documentsDir += "/TowerFall";
				}
			}
			else if (SDL2.SDL.SDL_GetPlatform().Equals("Mac OS X"))
			{
				documentsDir = Environment.GetEnvironmentVariable("HOME");
				if(string.IsNullOrEmpty(documentsDir))
				{
					documentsDir = ".";
				}
				else
				{
					documentsDir += "/Library/Application Support/TowerFall";
				}
			}
			else if (!SDL2.SDL.SDL_GetPlatform().Equals("Windows"))
			{
				throw new Exception("Unhandled SDL2 platform!");
			}
			return documentsDir;
		}
	}
}
