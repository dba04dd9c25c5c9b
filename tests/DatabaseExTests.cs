/*
 * Tests WhereClip<T> conditions and the list helpers in memory. ToLambda turns each clip into an
 * expression tree, which is compiled and applied to four fixed fruits, so the tests compare the
 * ids kept rather than any SQL. Fruit 2 has a null Price, and fruits 1 and 4 share the price 10
 * and the prefix ap; the nullable, In, Like, Distinct and comparer cases rely on this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CybeTia.Utility.Database;
using Xunit;

namespace CybeTia.Tests
{
    public class Fruit
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? Price { get; set; }
    }

    public class DatabaseExTests
    {
        private static readonly List<Fruit> Fruits = new List<Fruit>
        {
            new Fruit { Id = 1, Name = "apple", Price = 10 },
            new Fruit { Id = 2, Name = "banana", Price = null },
            new Fruit { Id = 3, Name = "cherry", Price = 30 },
            new Fruit { Id = 4, Name = "apricot", Price = 10 },
        };

        private static int[] Ids(WhereClip<Fruit> clip)
        {
            return Fruits.Where(clip.ToLambda().Compile()).Select(f => f.Id).ToArray();
        }

        private static WhereClip<Fruit> New()
        {
            return new WhereClipBuilder<Fruit>().Create();
        }

        [Fact]
        public void Comparisons_filter_a_list()
        {
            Assert.Equal(new[] { 2 }, Ids(New().Equal(f => f.Id, 2)));
            Assert.Equal(new[] { 1, 3, 4 }, Ids(New().NotEqual(f => f.Id, 2)));
            Assert.Equal(new[] { 3, 4 }, Ids(New().GreaterThan(f => f.Id, 2)));
            Assert.Equal(new[] { 2, 3, 4 }, Ids(New().GreaterThanOrEqual(f => f.Id, 2)));
            Assert.Equal(new[] { 1 }, Ids(New().LessThan(f => f.Id, 2)));
            Assert.Equal(new[] { 1, 2 }, Ids(New().LessThanOrEqual(f => f.Id, 2)));
            // Conditions chained on one clip must all hold: ids above 1 and below 4 give 2 and 3,
            // and NotEqual 2 leaves only 3.
            Assert.Equal(new[] { 3 }, Ids(New().GreaterThan(f => f.Id, 1).LessThan(f => f.Id, 4).NotEqual(f => f.Id, 2)));
        }

        [Fact]
        public void In_and_nullable_properties()
        {
            Assert.Equal(new[] { 1, 3 }, Ids(New().In(f => f.Id, 1, 3)));
            // In with no values matches nothing.
            Assert.Empty(Ids(New().In(f => f.Id)));
            Assert.Equal(new[] { 1, 4 }, Ids(New().Equal(f => f.Price, 10)));
            // Equal with null on an int? property keeps only the fruit whose Price is null; the
            // last case also accepts null as one of the In values.
            Assert.Equal(new[] { 2 }, Ids(New().Equal(f => f.Price, null)));
            Assert.Equal(new[] { 2, 3 }, Ids(New().In(f => f.Price, 30, null)));
        }

        [Fact]
        public void Like_calls_the_string_method_of_each_option()
        {
            // The default option keeps apple and apricot, as both Contains and StartsWith would
            // for ap.
            Assert.Equal(new[] { 1, 4 }, Ids(New().Like(f => f.Name, "ap")));
            Assert.Equal(new[] { 1, 4 }, Ids(New().Like(f => f.Name, "ap", LikeOption.StartsWith)));
            Assert.Equal(new[] { 2 }, Ids(New().Like(f => f.Name, "na", LikeOption.EndsWith)));
            Assert.Equal(new[] { 2 }, Ids(New().Like(f => f.Name, "nan", LikeOption.Contains)));
        }

        [Fact]
        public void Clips_combine_with_and_or_not_and_the_operators()
        {
            var builder = new WhereClipBuilder<Fruit>();
            Assert.Equal(new[] { 4 }, Ids(builder.Create(f => f.Price == 10).And(builder.Create(f => f.Id > 1))));
            Assert.Equal(new[] { 1, 3 }, Ids(builder.Create(f => f.Id == 1).Or(builder.Create(f => f.Id == 3))));
            Assert.Equal(new[] { 2, 3, 4 }, Ids(builder.Create(f => f.Id == 1).Not()));
            // OR-ing an empty clip with a condition yields that condition alone, although an empty
            // clip on its own keeps all four fruits.
            Assert.Equal(new[] { 1 }, Ids(builder.Create().Or(f => f.Id == 1)));
            Assert.Equal(new[] { 3 }, Ids(builder.Create().Or(builder.Create(f => f.Id == 3))));
            Assert.Equal(new[] { 1 }, Ids(builder.Create(f => f.Id > 0).And(f => new[] { "apple" }.Any(n => n == f.Name))));
            Assert.Equal(new[] { 1, 2, 3, 4 }, Ids(New()));
            Assert.Equal(new[] { 1, 2 }, Ids(builder.Create(f => f.Id == 1).Or(f => f.Id == 2)));
            Assert.Equal(new[] { 3 }, Ids(builder.Create(f => f.Id > 1).And(f => f.Name.StartsWith("c"))));
            Assert.Equal(new[] { 3 }, Ids(builder.Create(f => f.Id > 1).Add(f => f.Price == 30)));
            Assert.Equal(new[] { 1 }, Ids(builder.Create(f => f.Price == 10) & builder.Create(f => f.Id < 2)));
            Assert.Equal(new[] { 2, 3 }, Ids(builder.Create(f => f.Id == 2) | builder.Create(f => f.Id == 3)));
            // || on two clips gives their union: id 2 plus ids 1 and 4, which cost 10.
            Assert.Equal(new[] { 1, 2, 4 }, Ids(builder.Create(f => f.Id == 2) || builder.Create(f => f.Price == 10)));
        }

        [Fact]
        public void OrderBy_applies_each_clip_in_turn()
        {
            var ordered = Fruits.AsQueryable().OrderBy(new[]
            {
                new OrderClip("Price"),
                new OrderClip { Field = "Name", Rule = OrderRule.DESC }
            });
            // Ordering is by Price, then by Name descending: the null Price comes first (2), the
            // two 10s order apricot before apple (4, 1), then 30 (3).
            Assert.Equal(new[] { 2, 4, 1, 3 }, ordered.Select(f => f.Id).ToArray());
            // An empty clip array gives null rather than the unsorted query.
            Assert.Null(Fruits.AsQueryable().OrderBy(new OrderClip[0]));
        }

        [Fact]
        public void Sort_Distinct_and_Intersect_by_key()
        {
            var list = new List<Fruit>(Fruits);
            list.Sort(f => f.Name);
            Assert.Equal(new[] { 1, 4, 2, 3 }, list.Select(f => f.Id).ToArray());

            // Distinct by Price keeps the first fruit of each price, so apricot, priced 10 like
            // apple, is dropped.
            Assert.Equal(new[] { 1, 2, 3 }, Fruits.Distinct(f => f.Price).Select(f => f.Id).ToArray());

            var other = new[] { new Fruit { Id = 3 }, new Fruit { Id = 9 } };
            Assert.Equal(new[] { 3 }, Fruits.Intersect(other, f => f.Id).Select(f => f.Id).ToArray());
        }

        [Fact]
        public void CommonEqualityComparerEx_uses_the_predicate()
        {
            var comparer = new CommonEqualityComparerEx<Fruit>((x, y) => x.Name[0] == y.Name[0]);
            // The predicate compares first letters, so apple and apricot are equal while apple and
            // banana are not; Distinct with this comparer drops apricot.
            Assert.True(comparer.Equals(Fruits[0], Fruits[3]));
            Assert.False(comparer.Equals(Fruits[0], Fruits[1]));
            Assert.Equal(new[] { 1, 2, 3 }, Fruits.Distinct(comparer).Select(f => f.Id).ToArray());
        }
    }
}
