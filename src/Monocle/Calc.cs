/*
 * Grab bag of static helpers shared by the whole game: the shared random generator with a seed
 * stack and random picks, angle and vector math, colour parsing, XmlElement attribute and child
 * readers/writers (also usable as extension methods), CSV and bit-grid text formats, file access,
 * the save-file serializer (XML data contracts, so [Serializable] fields and TimeSpans round-trip)
 * and a debug log. Grids are indexed [x, y]; bit grids are rows of '0'/'1' separated by newlines,
 * int grids are rows of comma separated values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public static class Calc
	{
		public const string LOADPATH = "Content";
		public const string DW_LOADPATH = "DarkWorldContent";

		public const float PI = MathHelper.Pi;
		public const float HalfPI = MathHelper.PiOver2;
		public const float HALF_PI = MathHelper.PiOver2;
		public const float QuarterPI = MathHelper.PiOver4;
		public const float DEG_TO_RAD = MathHelper.Pi / 180f;
		public const float DEG2RAD = DEG_TO_RAD;
		public const float D2R = DEG_TO_RAD;
		public const float DEG = DEG_TO_RAD;

		#region Random

		public static Random Random = new Random();
		private static Stack<Random> randomStack = new Stack<Random>();

		public static void PushRandom(int seed)
		{
			randomStack.Push(Random);
			Random = new Random(seed);
		}

		public static void PushRandom()
		{
			randomStack.Push(Random);
			Random = new Random();
		}

		public static void PopRandom()
		{
			Random = randomStack.Pop();
		}

		public static T Choose<T>(this Random random, params T[] choices)
		{
			return choices[random.Next(choices.Length)];
		}

		public static T Choose<T>(this Random random, List<T> choices)
		{
			return choices[random.Next(choices.Count)];
		}

		/// <summary>
		/// min plus a random amount in [0, add).
		/// </summary>
		public static int Range(this Random random, int min, int add)
		{
			return min + (int)(random.NextDouble() * add);
		}

		public static float Range(this Random random, float min, float add)
		{
			return min + random.NextFloat(add);
		}

		public static Vector2 Range(this Random random, Vector2 min, Vector2 add)
		{
			return min + new Vector2(random.NextFloat(add.X), random.NextFloat(add.Y));
		}

		public static bool Chance(this Random random, double chance)
		{
			return random.NextDouble() < chance;
		}

		public static float NextFloat(this Random random)
		{
			return (float)random.NextDouble();
		}

		public static float NextFloat(this Random random, float max)
		{
			return random.NextFloat() * max;
		}

		public static float NextAngle(this Random random)
		{
			return random.NextFloat(MathHelper.TwoPi);
		}

		public static void Shuffle<T>(this List<T> list, Random random)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = random.Next(i + 1);
				T t = list[i];
				list[i] = list[j];
				list[j] = t;
			}
		}

		public static void Shuffle<T>(this List<T> list)
		{
			list.Shuffle(Random);
		}

		/// <summary>
		/// Shuffles the list so that notFirst does not end up at index 0 (unless it is alone).
		/// </summary>
		public static void ShuffleNotFirst<T>(this List<T> list, T notFirst)
		{
			list.Shuffle();
			if (list.Count > 1 && EqualityComparer<T>.Default.Equals(list[0], notFirst))
			{
				int j = Random.Next(1, list.Count);
				list[0] = list[j];
				list[j] = notFirst;
			}
		}

		public static T GiveMe<T>(int index, params T[] choices)
		{
			return choices[index];
		}

		public static int Count<T>(T target, params T[] values)
		{
			int count = 0;
			foreach (T v in values)
				if (EqualityComparer<T>.Default.Equals(v, target))
					count++;
			return count;
		}

		#endregion

		#region Math

		public static float Approach(float value, float target, float step)
		{
			return value > target ? Math.Max(value - step, target) : Math.Min(value + step, target);
		}

		public static Vector2 Approach(Vector2 value, Vector2 target, float step)
		{
			Vector2 diff = target - value;
			if (diff.Length() <= step)
				return target;
			return value + Vector2.Normalize(diff) * step;
		}

		public static int Clamp(int value, int min, int max)
		{
			return Math.Min(Math.Max(value, min), max);
		}

		public static float Percent(float value, float zeroAt, float oneAt)
		{
			return MathHelper.Clamp((value - zeroAt) / (oneAt - zeroAt), 0f, 1f);
		}

		/// <summary>
		/// Rounds value to the nearest multiple of increment, shifted by offset.
		/// </summary>
		public static float Snap(float value, float increment, float offset = 0f)
		{
			return (float)Math.Round((value - offset) / increment) * increment + offset;
		}

		/// <summary>
		/// 0 to 1 over the first half of t, back to 0 over the second half.
		/// </summary>
		public static float YoYo(float t)
		{
			return t <= 0.5f ? t * 2f : 2f - t * 2f;
		}

		public static Vector2 LerpSnap(Vector2 value, Vector2 target, float amount, float snapDistance)
		{
			Vector2 v = Vector2.Lerp(value, target, amount);
			return (v - target).Length() <= snapDistance ? target : v;
		}

		public static float ToRad(this float degrees)
		{
			return degrees * DEG_TO_RAD;
		}

		public static float Angle(Vector2 vector)
		{
			return (float)Math.Atan2(vector.Y, vector.X);
		}

		public static float Angle(Vector2 from, Vector2 to)
		{
			return Angle(to - from);
		}

		public static Vector2 AngleToVector(float angle, float length = 1f)
		{
			return new Vector2((float)Math.Cos(angle) * length, (float)Math.Sin(angle) * length);
		}

		/// <summary>
		/// Signed turn from angle a to angle b, in [-PI, PI].
		/// </summary>
		public static float AngleDiff(float a, float b)
		{
			float diff = (b - a) % MathHelper.TwoPi;
			if (diff > MathHelper.Pi)
				diff -= MathHelper.TwoPi;
			else if (diff < -MathHelper.Pi)
				diff += MathHelper.TwoPi;
			return diff;
		}

		public static float AngleDifference(float a, float b)
		{
			return AngleDiff(a, b);
		}

		public static float AbsAngleDiff(float a, float b)
		{
			return Math.Abs(AngleDiff(a, b));
		}

		/// <summary>
		/// The turn from current to whichever of a and b is closer.
		/// </summary>
		public static float ShorterAngleDifference(float current, float a, float b)
		{
			float da = AngleDiff(current, a);
			float db = AngleDiff(current, b);
			return Math.Abs(da) <= Math.Abs(db) ? da : db;
		}

		public static float AngleApproach(float value, float target, float maxMove)
		{
			return value + MathHelper.Clamp(AngleDiff(value, target), -maxMove, maxMove);
		}

		public static Vector2 SafeNormalize(this Vector2 vector)
		{
			return vector.SafeNormalize(Vector2.Zero);
		}

		public static Vector2 SafeNormalize(this Vector2 vector, float length)
		{
			return vector.SafeNormalize() * length;
		}

		public static Vector2 SafeNormalize(this Vector2 vector, Vector2 ifZero)
		{
			if (vector == Vector2.Zero)
				return ifZero;
			return Vector2.Normalize(vector);
		}

		/// <summary>
		/// The vector snapped to the nearest of the eight compass directions, unit length.
		/// </summary>
		public static Vector2 EightWayNormal(this Vector2 vector)
		{
			if (vector == Vector2.Zero)
				return Vector2.Zero;
			return AngleToVector(Snap(Angle(vector), MathHelper.PiOver4), 1f);
		}

		public static Vector2 Perpendicular(this Vector2 vector)
		{
			return new Vector2(-vector.Y, vector.X);
		}

		public static Vector2 Rotate(this Vector2 vector, float angle)
		{
			float cos = (float)Math.Cos(angle);
			float sin = (float)Math.Sin(angle);
			return new Vector2(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos);
		}

		public static Vector2 Floor(this Vector2 vector)
		{
			return new Vector2((float)Math.Floor(vector.X), (float)Math.Floor(vector.Y));
		}

		public static Vector2 Round(this Vector2 vector)
		{
			return new Vector2((float)Math.Round(vector.X), (float)Math.Round(vector.Y));
		}

		public static Vector2 Ceiling(this Vector2 vector)
		{
			return new Vector2((float)Math.Ceiling(vector.X), (float)Math.Ceiling(vector.Y));
		}

		public static Vector2 Abs(this Vector2 vector)
		{
			return new Vector2(Math.Abs(vector.X), Math.Abs(vector.Y));
		}

		#endregion

		#region Colors and strings

		/// <summary>
		/// Parses "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
		/// </summary>
		public static Color HexToColor(string hex)
		{
			hex = hex.Trim().TrimStart('#');
			uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			if (hex.Length >= 8)
				return new Color((int)(v >> 24) & 255, (int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
			return new Color((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
		}

		public static Color Invert(this Color color)
		{
			return new Color(255 - color.R, 255 - color.G, 255 - color.B, color.A);
		}

		/// <summary>
		/// The number with leading zeros up to minDigits.
		/// </summary>
		public static string ToString(int num, int minDigits)
		{
			return num.ToString(CultureInfo.InvariantCulture).PadLeft(minDigits, '0');
		}

		public static string ToStringInvariant(this float value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		public static string ToStringInvariant(this float value, string format)
		{
			return value.ToString(format, CultureInfo.InvariantCulture);
		}

		public static T StringToEnum<T>(string str) where T : struct
		{
			return (T)Enum.Parse(typeof(T), str.Trim(), true);
		}

		public static int EnumLength(Type enumType)
		{
			return Enum.GetValues(enumType).Length;
		}

		/// <summary>
		/// Word-wraps text to lines no wider than maxLineWidth; newLine forces a break.
		/// </summary>
		public static string[] SplitLines(string text, SpriteFont font, int maxLineWidth, char newLine = '\n')
		{
			List<string> lines = new List<string>();
			foreach (string paragraph in text.Split(newLine))
			{
				string line = "";
				foreach (string word in paragraph.Split(' '))
				{
					string attempt = line.Length == 0 ? word : line + " " + word;
					if (line.Length > 0 && font.MeasureString(attempt).X > maxLineWidth)
					{
						lines.Add(line);
						line = word;
					}
					else
						line = attempt;
				}
				lines.Add(line);
			}
			return lines.ToArray();
		}

		/// <summary>
		/// Looks up an instance method of obj by name as a delegate of type T, or null.
		/// </summary>
		public static T GetMethod<T>(object obj, string name) where T : Delegate
		{
			MethodInfo method = obj.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null)
				return null;
			return (T)Delegate.CreateDelegate(typeof(T), obj, method, false);
		}

		public static void Log(params object[] obj)
		{
			foreach (object o in obj)
				Console.WriteLine(o == null ? "null" : o.ToString());
		}

		#endregion

		#region Arrays

		/// <summary>
		/// Returns the array resized to length (new array if null), keeping existing entries.
		/// </summary>
		public static T[] VerifyLength<T>(T[] array, int length)
		{
			if (array == null)
				return new T[length];
			if (array.Length != length)
				Array.Resize(ref array, length);
			return array;
		}

		public static T[][] VerifyLength<T>(T[][] array, int length0, int length1)
		{
			array = VerifyLength<T[]>(array, length0);
			for (int i = 0; i < array.Length; i++)
				array[i] = VerifyLength(array[i], length1);
			return array;
		}

		#endregion

		#region CSV and bit grids

		private static readonly char[] lineSeparators = { '\n', '\r' };

		private static string[] Rows(string text)
		{
			List<string> rows = new List<string>();
			foreach (string row in text.Split(lineSeparators, StringSplitOptions.RemoveEmptyEntries))
				if (row.Trim().Length > 0)
					rows.Add(row.Trim());
			return rows.ToArray();
		}

		public static string[] ReadCSV(string csv)
		{
			string[] values = csv.Split(',');
			for (int i = 0; i < values.Length; i++)
				values[i] = values[i].Trim();
			return values;
		}

		public static int[] ReadCSVInt(string csv)
		{
			if (csv.Trim().Length == 0)
				return new int[0];
			string[] values = ReadCSV(csv);
			int[] ints = new int[values.Length];
			for (int i = 0; i < values.Length; i++)
				ints[i] = int.Parse(values[i], CultureInfo.InvariantCulture);
			return ints;
		}

		/// <summary>
		/// Rows of comma separated ints into an int[width, height]; cells not given are -1.
		/// </summary>
		public static int[,] ReadCSVIntGrid(string csv, int width, int height)
		{
			int[,] grid = new int[width, height];
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++)
					grid[x, y] = -1;
			string[] rows = Rows(csv);
			for (int y = 0; y < height && y < rows.Length; y++)
			{
				int[] row = ReadCSVInt(rows[y]);
				for (int x = 0; x < width && x < row.Length; x++)
					grid[x, y] = row[x];
			}
			return grid;
		}

		public static string IntGridToCSV(int[,] grid)
		{
			StringBuilder sb = new StringBuilder();
			for (int y = 0; y < grid.GetLength(1); y++)
			{
				if (y > 0)
					sb.Append('\n');
				for (int x = 0; x < grid.GetLength(0); x++)
				{
					if (x > 0)
						sb.Append(',');
					sb.Append(grid[x, y].ToString(CultureInfo.InvariantCulture));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Rows of '0'/'1' into a bool[width, height]; cells not given are false.
		/// </summary>
		public static bool[,] GetBitData(string data, int width, int height)
		{
			bool[,] bits = new bool[width, height];
			string[] rows = Rows(data);
			for (int y = 0; y < height && y < rows.Length; y++)
				for (int x = 0; x < width && x < rows[y].Length; x++)
					bits[x, y] = rows[y][x] == '1';
			return bits;
		}

		public static string FormatBitData(bool[,] bits)
		{
			StringBuilder sb = new StringBuilder();
			for (int y = 0; y < bits.GetLength(1); y++)
			{
				if (y > 0)
					sb.Append('\n');
				for (int x = 0; x < bits.GetLength(0); x++)
					sb.Append(bits[x, y] ? '1' : '0');
			}
			return sb.ToString();
		}

		#endregion

		#region XML

		public static XmlDocument LoadXML(string filename)
		{
			XmlDocument doc = new XmlDocument();
			using (FileStream stream = File.OpenRead(filename))
				doc.Load(stream);
			return doc;
		}

		public static bool HasAttr(this XmlElement xml, string name)
		{
			return xml.Attributes[name] != null;
		}

		public static string Attr(this XmlElement xml, string name)
		{
			return xml.Attributes[name].InnerText;
		}

		public static int AttrInt(this XmlElement xml, string name)
		{
			return int.Parse(xml.Attr(name), CultureInfo.InvariantCulture);
		}

		public static int AttrInt(this XmlElement xml, string name, int defaultValue)
		{
			return xml.HasAttr(name) ? xml.AttrInt(name) : defaultValue;
		}

		public static float AttrFloat(this XmlElement xml, string name)
		{
			return float.Parse(xml.Attr(name), CultureInfo.InvariantCulture);
		}

		public static float AttrFloat(this XmlElement xml, string name, float defaultValue)
		{
			return xml.HasAttr(name) ? xml.AttrFloat(name) : defaultValue;
		}

		public static bool AttrBool(this XmlElement xml, string name)
		{
			return bool.Parse(xml.Attr(name));
		}

		public static bool AttrBool(this XmlElement xml, string name, bool defaultValue)
		{
			return xml.HasAttr(name) ? xml.AttrBool(name) : defaultValue;
		}

		public static T AttrEnum<T>(this XmlElement xml, string name) where T : struct
		{
			return StringToEnum<T>(xml.Attr(name));
		}

		public static T AttrEnum<T>(this XmlElement xml, string name, T defaultValue) where T : struct
		{
			return xml.HasAttr(name) ? xml.AttrEnum<T>(name) : defaultValue;
		}

		public static Color AttrHexColor(this XmlElement xml, string name)
		{
			return HexToColor(xml.Attr(name));
		}

		public static Color AttrHexColor(this XmlElement xml, string name, Color defaultValue)
		{
			return xml.HasAttr(name) ? xml.AttrHexColor(name) : defaultValue;
		}

		/// <summary>
		/// The x and y attributes.
		/// </summary>
		public static Vector2 Position(this XmlElement xml)
		{
			return new Vector2(xml.AttrFloat("x"), xml.AttrFloat("y"));
		}

		public static Vector2 Position(this XmlElement xml, Vector2 defaultValue)
		{
			return new Vector2(xml.AttrFloat("x", defaultValue.X), xml.AttrFloat("y", defaultValue.Y));
		}

		/// <summary>
		/// Positions of the "node" child elements, after the element's own position if asked.
		/// </summary>
		public static Vector2[] Nodes(this XmlElement xml, bool includePosition = false)
		{
			List<Vector2> nodes = new List<Vector2>();
			if (includePosition)
				nodes.Add(xml.Position());
			foreach (XmlElement node in xml.GetElementsByTagName("node"))
				nodes.Add(node.Position());
			return nodes.ToArray();
		}

		public static Vector2 FirstNode(this XmlElement xml)
		{
			return ((XmlElement)xml.GetElementsByTagName("node")[0]).Position();
		}

		public static void SetAttr(this XmlElement xml, string name, object value)
		{
			XmlAttribute attr = xml.Attributes[name];
			if (attr == null)
			{
				attr = xml.OwnerDocument.CreateAttribute(name);
				xml.Attributes.Append(attr);
			}
			attr.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static bool HasChild(this XmlElement xml, string name)
		{
			return xml[name] != null;
		}

		public static XmlElement CreateChild(this XmlElement xml, string name)
		{
			XmlElement child = xml.OwnerDocument.CreateElement(name);
			xml.AppendChild(child);
			return child;
		}

		public static void SetChild(this XmlElement xml, string name, object value)
		{
			XmlElement child = xml[name] ?? xml.CreateChild(name);
			child.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static string ChildText(this XmlElement xml, string name)
		{
			return xml[name].InnerText;
		}

		public static string ChildText(this XmlElement xml, string name, string defaultValue)
		{
			return xml.HasChild(name) ? xml.ChildText(name) : defaultValue;
		}

		public static int ChildInt(this XmlElement xml, string name)
		{
			return int.Parse(xml.ChildText(name), CultureInfo.InvariantCulture);
		}

		public static int ChildInt(this XmlElement xml, string name, int defaultValue)
		{
			return xml.HasChild(name) ? xml.ChildInt(name) : defaultValue;
		}

		public static ulong ChildULong(this XmlElement xml, string name)
		{
			return ulong.Parse(xml.ChildText(name), CultureInfo.InvariantCulture);
		}

		public static float ChildFloat(this XmlElement xml, string name)
		{
			return float.Parse(xml.ChildText(name), CultureInfo.InvariantCulture);
		}

		public static float ChildFloat(this XmlElement xml, string name, float defaultValue)
		{
			return xml.HasChild(name) ? xml.ChildFloat(name) : defaultValue;
		}

		public static bool ChildBool(this XmlElement xml, string name)
		{
			return bool.Parse(xml.ChildText(name).Trim());
		}

		public static bool ChildBool(this XmlElement xml, string name, bool defaultValue)
		{
			return xml.HasChild(name) ? xml.ChildBool(name) : defaultValue;
		}

		public static T ChildEnum<T>(this XmlElement xml, string name) where T : struct
		{
			return StringToEnum<T>(xml.ChildText(name));
		}

		public static T ChildEnum<T>(this XmlElement xml, string name, T defaultValue) where T : struct
		{
			return xml.HasChild(name) ? xml.ChildEnum<T>(name) : defaultValue;
		}

		public static Color ChildHexColor(this XmlElement xml, string name)
		{
			return HexToColor(xml.ChildText(name));
		}

		public static Color ChildHexColor(this XmlElement xml, string name, Color defaultValue)
		{
			return xml.HasChild(name) ? xml.ChildHexColor(name) : defaultValue;
		}

		public static Color ChildHexColor(this XmlElement xml, string name, string defaultHex)
		{
			return HexToColor(xml.ChildText(name, defaultHex));
		}

		/// <summary>
		/// The x and y attributes of the named child element.
		/// </summary>
		public static Vector2 ChildPosition(this XmlElement xml, string name)
		{
			return xml[name].Position();
		}

		public static Vector2 ChildPosition(this XmlElement xml, string name, Vector2 defaultValue)
		{
			return xml.HasChild(name) ? xml[name].Position(defaultValue) : defaultValue;
		}

		#endregion

		#region Files

		public static bool FileExists(string filename)
		{
			return File.Exists(filename);
		}

		/// <summary>
		/// Reads an object written by SaveFile. Returns null and sets error on failure.
		/// </summary>
		public static T LoadFile<T>(string filename, out string error) where T : class
		{
			error = null;
			try
			{
				using (FileStream stream = File.OpenRead(filename))
					return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
			}
			catch (Exception e)
			{
				error = e.Message;
				return null;
			}
		}

		/// <summary>
		/// Writes obj as XML through a temporary file. Returns null, or the error text on failure.
		/// </summary>
		public static string SaveFile<T>(T obj, string filename)
		{
			string temp = filename + ".tmp";
			try
			{
				using (FileStream stream = File.Create(temp))
					new DataContractSerializer(typeof(T)).WriteObject(stream, obj);
				File.Move(temp, filename, true);
				return null;
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

		#endregion
	}
}
