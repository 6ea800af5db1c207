/*
 * Wraps an identifier string in a serializable reference type whose equality, hashing and
 * operators compare only that string, so instances built from the same text are equal. New ids use
 * System.Guid's string form, and ToString reports EmptyGuid for null or empty ids.
 */
using System;

namespace MELDENEX
{
	[Serializable]
	public class Guid : IEquatable<Guid>
	{
		/// <summary>
		/// The constructor stores any string here unchecked, including null.
		/// </summary>
		public string m_id;

		public Guid(string id)
		{
			this.m_id = id;
		}

		public Guid()
		{
			m_id = NewGuidString();
		}

		public static readonly string EmptyGuid = System.Guid.Empty.ToString();

		/// <summary>
		/// Each access builds a new instance, so compare it by value.
		/// </summary>
		public static Guid Empty { get { return new Guid(EmptyGuid); } }

		public static string NewGuidString()
		{
			return System.Guid.NewGuid().ToString();
		}

		public static Guid NewGuid()
		{
			return new Guid(NewGuidString());
		}

		public override bool Equals(object other)
		{
			return other is Guid && this.m_id == ((Guid)other).m_id;
		}

		public bool Equals(Guid other)
		{
			return (object)other != null && this.m_id == other.m_id;
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(this.m_id) ? Guid.EmptyGuid : this.m_id;
		}

		public override int GetHashCode()
		{
			// A null id hashes to 0, matching Equals, which treats two null ids as equal.
			return this.m_id == null ? 0 : this.m_id.GetHashCode();
		}

		public static bool operator == (Guid a, Guid b)
		{
			// The object casts avoid recursing into this operator; two nulls are equal, one null
			// is not.
			if ((object)a == null || (object)b == null)
				return (object)a == (object)b;
			return a.m_id == b.m_id;
		}
		public static bool operator == (Guid a, string b)
		{
			return a.m_id == b;
		}
		public static bool operator == (string a, Guid b)
		{
			return a == b.m_id;
		}
		public static bool operator != (Guid a, Guid b)
		{
			return !(a == b);
		}
		public static bool operator != (Guid a, string b)
		{
			return !(a == b);
		}
		public static bool operator != (string a, Guid b)
		{
			return !(a == b);
		}
	}
}
