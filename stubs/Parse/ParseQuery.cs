// Stand-in for the Parse SDK (ParseQuery<T>): an immutable query run over the records of the in-process store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
	/// <summary>
	/// Conditions, order, skip and limit are applied in memory to the records of ParseStore, inside
	/// ParseStore.Run under its lock; the Parse SDK instead sends the query to a Parse server to
	/// run.
	/// </summary>
	public class ParseQuery<T> where T : ParseObject
	{
		readonly string m_className;
		List<Func<Func<string, object>, bool>> m_where = new List<Func<Func<string, object>, bool>>();
		string m_order;
		bool m_descending;
		int m_skip, m_limit = 100;

		internal ParseQuery(string className) { m_className = className; }

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			var e = ParseStore.Encode(value);
			return Where(f => ParseStore.Compare(f(key), e) == 0);
		}

		public ParseQuery<T> WhereNotEqualTo(string key, object value)
		{
			var e = ParseStore.Encode(value);
			return Where(f => ParseStore.Compare(f(key), e) != 0);
		}

		public ParseQuery<T> WhereExists(string key)
		{
			return Where(f => f(key) != null);
		}

		public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value)
		{
			var e = ParseStore.Encode(value);
			return Where(f => ParseStore.Compare(f(key), e) >= 0);
		}

		public ParseQuery<T> WhereLessThan(string key, object value)
		{
			var e = ParseStore.Encode(value);
			return Where(f => ParseStore.Compare(f(key), e) < 0);
		}

		public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
		{
			var es = values.Select(v => ParseStore.Encode(v)).ToList();
			return Where(f => es.Any(e => ParseStore.Compare(f(key), e) == 0));
		}

		public ParseQuery<T> OrderBy(string key) { return With(q => { q.m_order = key; q.m_descending = false; }); }
		public ParseQuery<T> OrderByDescending(string key) { return With(q => { q.m_order = key; q.m_descending = true; }); }
		public ParseQuery<T> Skip(int count) { return With(q => q.m_skip = count); }
		public ParseQuery<T> Limit(int count) { return With(q => q.m_limit = count); }

		public Task<IEnumerable<T>> FindAsync(CancellationToken cancellationToken = default)
		{
			return ParseStore.Run(() => (IEnumerable<T>)Find(m_skip, m_limit), cancellationToken);
		}

		public Task<T> FirstAsync()
		{
			return ParseStore.Run(() =>
			{
				var first = Find(m_skip, 1).FirstOrDefault();
				if (first == null)
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No results matched the query.");
				return first;
			});
		}

		public Task<int> CountAsync()
		{
			return ParseStore.Run(() => Matches().Count());
		}

		ParseQuery<T> With(Action<ParseQuery<T>> change)
		{
			var q = (ParseQuery<T>)MemberwiseClone();
			q.m_where = new List<Func<Func<string, object>, bool>>(m_where);
			change(q);
			return q;
		}

		ParseQuery<T> Where(Func<Func<string, object>, bool> test)
		{
			return With(q => q.m_where.Add(test));
		}

		// Records that pass every condition, as (objectId, field reader) pairs, in the requested order.
		IEnumerable<KeyValuePair<string, Func<string, object>>> Matches()
		{
			var rows = ParseStore.Table(m_className)
				.Select(r => new KeyValuePair<string, Func<string, object>>(r.Key, k => k == "objectId" ? r.Key : r.Value.GetValueOrDefault(k)))
				.Where(r => m_where.All(w => w(r.Value)));
			if (m_order == null)
				return rows;
			var order = Comparer<object>.Create((a, b) => ParseStore.Compare(a, b) ?? (a == null ? -1 : b == null ? 1 : 0));
			return m_descending ? rows.OrderByDescending(r => r.Value(m_order), order) : rows.OrderBy(r => r.Value(m_order), order);
		}

		List<T> Find(int skip, int limit)
		{
			return Matches().Skip(skip).Take(limit).Select(r => (T)ParseStore.Materialize(m_className, r.Key)).ToList();
		}
	}
}
