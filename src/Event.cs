using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace MELDENEX {

	/// <summary>
	/// Event bus: one subject per value type and key (a string or an enum value), made on first use.
	/// </summary>
	public static class Event {

		static Dictionary<KeyValuePair<Type, object>, object> s_subjects = new Dictionary<KeyValuePair<Type, object>, object>();

		public static Subject<T> Get<T>(object key) {
			var subjectKey = new KeyValuePair<Type, object>(typeof(T), key);
			object subject;
			if (!s_subjects.TryGetValue(subjectKey, out subject)) {
				subject = new Subject<T>();
				s_subjects.Add(subjectKey, subject);
			}
			return (Subject<T>)subject;
		}
	}
}
