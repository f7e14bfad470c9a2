/*
 * Checks how the field expressions given with -f are parsed into AdPropertyInfo objects: display
 * names, aggregators, sub-properties and value indexes. A call with several expressions is read by
 * index, while a call with one expression is used directly as a single AdPropertyInfo.
 */
using System;
using telsaTia.ADExtractor.Core;
using Xunit;

namespace telsaTia.ADExtractor.Tests
{
	/// <summary>
	/// Field expressions, as given with -f
	/// </summary>
	public class AdPropertyInfoTests
	{
		[Fact]
		public void DisplayNamesWithColonAndEqualSign()
		{
			// Both separators give a display name: ':' in the first expression and '=' in the
			// second.
			var fields = AdPropertyInfo.Parse("Name:cn", "Run=literal(42)");

			Assert.Equal("Name", fields[0].DisplayName);
			Assert.Equal("cn", fields[0].PropertyName);
			Assert.Equal(AggregationType.None, fields[0].Aggregation);
			Assert.Equal("Run", fields[1].DisplayName);
			// For literal(...) the text inside the parentheses ends up in PropertyName, so "42" is
			// the value itself and not an attribute name.
			Assert.Equal("42", fields[1].PropertyName);
			Assert.Equal(AggregationType.Literal, fields[1].Aggregation);
		}

		[Fact]
		public void AggregatorsAreReadIgnoringCase()
		{
			var fields = AdPropertyInfo.Parse("COUNT(memberOf)", "All(member)");

			Assert.Equal(AggregationType.Count, fields[0].Aggregation);
			Assert.Equal("memberOf", fields[0].PropertyName);
			// Without an explicit display name, the display name falls back to the attribute
			// inside the aggregator.
			Assert.Equal("memberOf", fields[0].DisplayName);
			Assert.Equal(AggregationType.All, fields[1].Aggregation);
		}

		[Fact]
		public void UnknownAggregatorIsNamed()
		{
			// xUnit's Assert.Throws<T> only passes for exactly that type, so Parse must throw a
			// plain Exception here and not a subclass.
			var ex = Assert.Throws<Exception>(() => AdPropertyInfo.Parse("sum(x)"));

			Assert.Equal("Unsupported aggregation 'sum'", ex.Message);
		}

		[Fact]
		public void SubPropertiesAndValueIndex()
		{
			// The dot splits the expression into the entry's own attribute and an attribute of the
			// entry it points to, and [2] belongs to the part it follows. The outer property keeps
			// index 0 and has exactly one sub-property.
			var field = AdPropertyInfo.Parse("manager.memberOf[2]");

			Assert.Equal("manager", field.PropertyName);
			Assert.Equal(0, field.SingleValueIndex);
			Assert.Single(field.SubProperties);
			Assert.Equal("memberOf", field.SubProperties[0].PropertyName);
			Assert.Equal(2, field.SubProperties[0].SingleValueIndex);
		}
	}
}
