/*
 * Attributes and small static helpers: a description attribute that resolves its text from a key
 * through an overridable lookup, argument checks that throw ArgumentOutOfRangeException, a
 * splitter that turns identifiers into words, and array merges that accept null.
 */
namespace DevExpress.Web {
	using System;
	/// <summary>Marks a property that an auto-format (skin) leaves alone.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
	public sealed class AutoFormatDisableAttribute : Attribute {
	}
	/// <summary>Description looked up by a key; derived attributes supply the texts.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public abstract class WebLocalizedDescriptionAttribute : System.ComponentModel.DescriptionAttribute {
		readonly string key;
		protected WebLocalizedDescriptionAttribute(string key) { this.key = key; }
		public string Key { get { return key; } }
		/// <summary>
		/// The base lookup returns null, so unless a derived class overrides GetLocalizedText the
		/// description is the empty string.
		/// </summary>
		public override string Description { get { return GetLocalizedText(key) ?? string.Empty; } }
		protected virtual string GetLocalizedText(string key) { return null; }
	}
}
namespace DevExpress.Web.ASPxTreeList {
	public class DevExpressWebASPxTreeListLocalizedDescriptionAttribute : DevExpress.Web.WebLocalizedDescriptionAttribute {
		public DevExpressWebASPxTreeListLocalizedDescriptionAttribute(string key) : base(key) { }
	}
}
namespace DevExpress.Utils {
	public enum DefaultBoolean { True, False, Default }
}
namespace DevExpress.Web.Internal {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Web.UI;
	public static class CommonUtils {
		public static void CheckNegativeValue(int value, string propertyName) {
			if(value < 0) throw new ArgumentOutOfRangeException(propertyName, value, propertyName + " must not be negative.");
		}
		public static void CheckNegativeOrZeroValue(int value, string propertyName) {
			if(value <= 0) throw new ArgumentOutOfRangeException(propertyName, value, propertyName + " must be greater than zero.");
		}
		/// <summary>"OrderDate" gives "Order Date", "HTMLText" gives "HTML Text", "Item2" gives "Item 2".</summary>
		public static string SplitPascalCaseString(string value) {
			if(string.IsNullOrEmpty(value)) return value;
			// Underscores become spaces first and letters keep their case, so "order_date" gives
			// "order date"; no space is added next to an existing one.
			value = value.Replace('_', ' ');
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < value.Length; i++) {
				char c = value[i];
				if(i > 0 && value[i - 1] != ' ' && c != ' ') {
					char prev = value[i - 1];
					bool next = i + 1 < value.Length && char.IsLower(value[i + 1]);
					// A capital starts a word after a non-capital, or after a capital when a
					// lower-case letter follows it, as with the T in "HTMLText". A capital right
					// after a digit does not, so "A1B" gives "A 1B". A digit starts a word after a
					// non-digit.
					if(char.IsUpper(c) && (!char.IsUpper(prev) || next) && !char.IsDigit(prev) || char.IsDigit(c) && !char.IsDigit(prev))
						sb.Append(' ');
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}
	public static class ViewStateUtils {
		/// <summary>
		/// The order is objects then newObjects; duplicates and null entries are kept, and a null
		/// array counts as empty.
		/// </summary>
		public static IStateManager[] GetMergedStateManagedObjects(IStateManager[] objects, IStateManager[] newObjects) {
			List<IStateManager> result = new List<IStateManager>();
			if(objects != null) result.AddRange(objects);
			if(newObjects != null) result.AddRange(newObjects);
			return result.ToArray();
		}
	}
	public static class DataUtils {
		/// <summary>
		/// Only strings from second are checked against the result so far, so ["a", "a"] and ["a",
		/// "b"] give ["a", "a", "b"].
		/// </summary>
		public static string[] MergeStringArrays(string[] first, string[] second) {
			List<string> result = new List<string>();
			if(first != null) result.AddRange(first);
			if(second != null)
				foreach(string s in second)
					if(!result.Contains(s)) result.Add(s);
			return result.ToArray();
		}
	}
}
