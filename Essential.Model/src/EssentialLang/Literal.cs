/*
 * Defines literal expressions that keep their source text in Value. Each subclass checks that text
 * with IsValid and converts it with GetTypedValue or its own typed property. The typed properties
 * parse the text on every read, so they follow later changes to Value.
 */
using System;
using System.Globalization;
using Essential.Core;

namespace Essential.Model.EssentialLang
{
	public abstract class Literal : ModelElement , IExpression
	{
		public string FullText
		{
			get { return Value; }
		}
        
		public abstract bool IsValid();
		public abstract object GetTypedValue();
		public override string ToString()
		{
			return Value;
		}

		public string Value { get; set; }
	}

	public class StringLiteral : Literal
	{
		public override bool IsValid()
		{
			return true;
		}

		public override object GetTypedValue()
		{
			return Value;
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
		}
	}

	public class DateTimeLiteral : Literal
	{
		/// <summary>
		/// Filled as a side effect of IsValid, which DateTimeValue calls before reading this field.
		/// </summary>
		private DateTime _internalValue;
		public string Zone { get; set; }

		public override bool IsValid()
		{
			try
			{
				// Value and Zone are joined and read as an XML date-time converted to local time;
				// null text becomes empty and fails as a format error.
				_internalValue=System.Xml.XmlConvert.ToDateTime(GetEnteredText() ?? string.Empty, System.Xml.XmlDateTimeSerializationMode.Local);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
		}
        
		public override object GetTypedValue()
		{
			return DateTimeValue;
		}

		public DateTime? DateTimeValue
		{
			get { return IsValid() ? new DateTime?(_internalValue) : null; }
		}

		/// <summary>
		/// Zone is appended only when it is set, and ToString returns this same joined text.
		/// </summary>
		private string GetEnteredText()
		{
			if (Zone == null)
			{
				return Value;
			}
			else
				return Value + Zone;
		}

		public override string ToString()
		{
			return GetEnteredText();
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
		}
	}

	public class CharLiteral : Literal
	{
		public override bool IsValid()
		{
			// Null or empty text is valid and gives a null CharValue; any other text must be
			// exactly one character.
			return string.IsNullOrEmpty(Value) || Value.Length == 1;
		}

		public override object GetTypedValue()
		{
			return CharValue;
		}

		public char? CharValue
		{
			get { return string.IsNullOrEmpty(Value) ? null : new char?(Value[0]); }
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
		}
	}

	public class BoolLiteral : Literal
	{
		private bool boolValue;

		public override bool IsValid()
		{
			// Null text is valid, and BoolValue returns null for it. Other text must pass
			// bool.TryParse, which ignores case, so "TRUE" is accepted.
			if (Value == null)
			{
				return true;
			}
			return bool.TryParse(Value, out boolValue);
		}
        
		public override object GetTypedValue()
		{
			return BoolValue;
		}

		public bool? BoolValue
		{
			// Calls IsValid so that boolValue is filled before it is read; a value such as "yes"
			// gives null.
			get { return string.IsNullOrEmpty(Value) ? null : (IsValid() ? new bool?(boolValue) : null); }
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
		}
	}

	public class NumericLiteral : Literal
	{
		private decimal decimalValue;

		public override bool IsValid()
		{
			if (Value == null)
			{
				return true;
			}
			// Read with the invariant culture, as the .ess decimal separator is a point.
			return decimal.TryParse(Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimalValue);
		}
        
		public override object GetTypedValue()
		{
			return DecimalValue;
		}

		/// <summary>
		/// IntValue and LongValue return null for empty text or when parsing fails, so "1.5" gives
		/// a null IntValue.
		/// </summary>
		public int? IntValue
		{
			get
			{
				int result;
				return string.IsNullOrEmpty(Value) ?
					null : (int.TryParse(this.Value, out result) ? new int?(result) : null);
			}
		}

		public long? LongValue
		{
			get
			{
				long result;
				return string.IsNullOrEmpty(Value) ?
					null : (long.TryParse(this.Value, out result) ? new long?(result) : null);
			}
		}

		public decimal? DecimalValue
		{
			get
			{
				decimal result;
				// Unlike IntValue, this accepts group separators and a decimal point, so "1,000.5"
				// gives 1000.5.
				return string.IsNullOrEmpty(Value) ?
					null : (decimal.TryParse(this.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? new decimal?(result) : null);
			}
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
		}
	}
}
