/*
 * Shared helpers for batching a sequence, deep copying through JSON, readable enum labels,
 * clamping and NaN tests for doubles, checksums over byte arrays whose trailing bytes hold the
 * sum, and lenient number parsing. The methods hold no state, and GetAllValuesAndDescriptions
 * builds its labels through Description.
 */
using ElneRa.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace ElneRa.Core.Extensions
{
	public static class Extensions
	{
		/// <summary>
		/// Lazily yields lists of batchSize items plus a final shorter one, so five items in
		/// batches of 2 give 2, 2, 1, and an empty input yields nothing.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> collection, int batchSize)
		{
			var nextbatch = new List<T>(batchSize);
			foreach (T item in collection)
			{
				nextbatch.Add(item);
				if (nextbatch.Count == batchSize)
				{
					yield return nextbatch;
					// A fresh list per batch keeps batches already yielded from changing.
					nextbatch = new List<T>(batchSize);
				}
			}
			if (nextbatch.Count > 0)
				yield return nextbatch;
		}

		public static T Clone<T>(this T original)
		{
			// Deep copy by a Json.NET round trip, so only what Json.NET serializes survives, and
			// reference loops are dropped.
			var json = JsonConvert.SerializeObject(original, Formatting.Indented, new JsonSerializerSettings
			{
				PreserveReferencesHandling = PreserveReferencesHandling.Objects,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore
			});

			var clone = JsonConvert.DeserializeObject<T>(json);

			return clone;
		}

		public static string Description(this Enum value)
		{
			object[] attributes = value.GetType().
				GetField(value.ToString()).
				GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (attributes.Any()) return (attributes.First() as DescriptionAttribute).Description;

			// If no description is found, the least we can do is replace underscores with spaces
			TextInfo ti = CultureInfo.CurrentCulture.TextInfo;
			// Without a Description, MM_HR becomes "Mm Hr" in the current culture.
			return ti.ToTitleCase(ti.ToLower(value.ToString().Replace("_", " ")));
		}

		public static IEnumerable<ValueDescription> GetAllValuesAndDescriptions(Type t)
		{
			if (!t.IsEnum)
				throw new ArgumentException("t must be an enum type");

			return Enum.GetValues(t)
				.Cast<Enum>()
				.Select((e) => new ValueDescription() { Value = e, Description = e.Description() })
				.ToList();
		}

		public static double Range(this double value, double min, double max)
		{
			if (value < min)
				return min;
			else if (value > max)
				return max;
			else
				return value;
		}

		public static bool IsNullOrFalse(this bool? value)
		{
			if (!value.HasValue)
				return true;
			return !value.Value;
		}

		public static bool Checksum8(this byte[] values)
		{
			byte checksum = 0;

			// Sums every byte but the last modulo 256 and compares the sum with the last byte, so
			// {0x10, 0x20, 0x30} passes.
			for (int i = 0; i < values.Length - 1; i++)
			{
				checksum += values[i];
			}

			return checksum == values[values.Length - 1];
		}

		public static bool Checksum16(this byte[] values)
		{
			ushort checksum = 0;

			for (int i = 0; i < values.Length - 2; i++)
			{
				checksum += values[i];
			}

			// The last two bytes hold the sum, high byte first, so {1, 2, 0, 3} compares 3 against
			// 3.
			ushort target = (ushort)((values[values.Length - 2] << 8) + values[values.Length - 1]);

			return checksum == target;
		}

		public static double ParseAsDouble(this string value)
		{
			double result;
			CultureInfo provider = CultureInfo.InvariantCulture;
			NumberStyles styles = NumberStyles.Any;
			// Commas become dots, so "1,5" reads as 1.5 but "1,234.5" fails, and a failed parse
			// returns 0.
			value = value.Replace(',', '.');
			if (double.TryParse(value, styles, provider, out result))
				return result;
			return result;
		}

		public static bool IsNaN(this double? value)
		{
			// A missing value counts as NaN.
			if (!value.HasValue)
				return true;
			return double.IsNaN(value.Value);
		}

		public static double ToVelocity(this Models.Materials material)
		{
			// m/s
			return 5892.8;
        }
    }

    public class ValueDescription
    {
        public System.Enum Value { get; set; }
        public string Description { get; set; }
    }
}
