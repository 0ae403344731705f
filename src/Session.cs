using System;
using System.Web;
using System.Web.Caching;
namespace WebCacheHelper
{
	/// <summary>
	///   Provides a common method for storing and accessing objects in the repository: 
	///   The HttpContext.Current.Session object.
	/// </summary>
	/// <typeparam name="T">The type of the item to be stored in the session.</typeparam>
	public class Session<T>
	{
		/// <summary>
		///   The name/key with which the object is accessed in the Session.
		/// </summary>
		private string Name;

		/// <summary>
		///   Gets or sets the value of the item stored in the Session at <see cref="Name"/>.
		/// </summary>
		/// <value>
		///   The value of the object (
		///   <typeparamref name="T"/>
		///   ) that is stored in the Session at <see cref="Name"/>.
		/// </value>
		public T Value
		{
			get
			{
				// HttpContext.Current and its Session exist only on a request thread with session
				// state enabled. Outside one, this line has no session to read from.
				object o = HttpContext.Current.Session[Name];
				// A missing key gives null, which fails the type test, so an absent entry reads as
				// default(T). A value stored under the same name with another type also reads as
				// default(T).
				if (o is T)
					return (T)o;

				return default(T);
			}

			set { HttpContext.Current.Session[Name] = value; }
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="Session&lt;T&gt;"/> class to be accessed
		///   in the in the HttpContext.Current.Session object by a random set name.
		/// </summary>
		public Session()
		{
			// A GUID key is private to this instance. Another Session<T> can reach the value only
			// when it is given the same explicit name.
			this.Name = Guid.NewGuid().ToString();
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="Session&lt;T&gt;"/> class with a specific
		///   name used to access the object in the session.
		/// </summary>
		/// <param name="name">
		///   The name used to access the object in the HttpContext.Current.Session.
		/// </param>
		public Session(string name)
		{
			this.Name = name;
		}
	}
}
