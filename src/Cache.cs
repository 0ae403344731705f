using System;
using System.Threading;
using System.Web;
using System.Web.Caching;
namespace WebCacheHelper
{
	/// <summary>
	///   Provides a common method for storing and accessing objects in the repository: 
	///   The cache.
	/// </summary>
	/// <typeparam name="T">The type of the item to be stored in the cache.</typeparam>
	public class Cache<T>
	{
		/// <summary>
		///   The name/key with which the object is accessed in the cache of the underlying framework.
		/// </summary>
		private string Name;

		/// <summary>
		///   Gets or sets the object that is stored in the cache at <see cref="Name"/>.
		/// </summary>
		/// <value>
		///   The value of the object (
		///   <typeparamref name="T"/>
		///   ) that is stored in the cache at <see cref="Name"/>.
		/// </value>
		public T Value
		{
			get
			{
				// The factory runs on the first read only; after that IntervalTimer is set and the
				// stored value is returned. A named instance built without a factory skips this
				// and behaves as a plain cache read. The lock lets one of several concurrent first
				// reads run the factory and start the timer; the others read the stored value.
				// IsIntervalBased and ValueFactory are set only by the constructors, so other
				// instances test them without taking the lock.
				if (IsIntervalBased && ValueFactory != null)
				{
					lock (this.IntervalLock)
					{
						if (IntervalTimer == null)
						{
							// The value is stored before the timer starts, so the first tick replaces
							// an existing entry rather than filling an empty one.
							T valueFactoryValue = ValueFactory();
							this.Value = valueFactoryValue;
							// Due time and period are both IntervalExpiration, so with a one-minute
							// interval the factory runs again at one minute, two minutes and so on, on
							// a thread-pool thread.
							IntervalTimer = new Timer(SetNewValue, null, IntervalExpiration, IntervalExpiration);
							return valueFactoryValue;
						}
					}
				}

				object o = HttpRuntime.Cache[Name];
				// A missing key gives null, and null is never "is T", so an absent or expired
				// entry reads as default(T). An entry of another type under the same name also
				// reads as default(T).
				if (o is T)
					return (T)o;

				return default(T);
			}

			set
			{
				// Interval-based values are stored with no expiry and NotRemovable priority so the
				// cache does not drop them between timer ticks. The old entry is removed first, as
				// Mono's cache throws when a NotRemovable entry is inserted again under its key. The
				// lock keeps concurrent sets of this instance from inserting between a remove and
				// an insert.
				if (IsIntervalBased)
				{
					lock (this.IntervalLock)
					{
						HttpRuntime.Cache.Remove(Name);
						HttpRuntime.Cache.Insert(Name, value, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
					}
				}

				else
					HttpRuntime.Cache.Insert(Name, value, null, AbsoluteExpiration, SlidingExpiration, CacheItemPriority.Normal, null);
			}
		}

		/// <summary>
		///   How long to leave the object in the cache without the object being accessed before
		///   it is automatically removed from the cache.
		/// </summary>
		private TimeSpan SlidingExpiration = Cache.NoSlidingExpiration;

		/// <summary>
		///   The absolute time at which the object expires from the cache and is removed.
		/// </summary>
		private DateTime AbsoluteExpiration = Cache.NoAbsoluteExpiration;

		/// <summary>
		///   The function (if any) that is called when updating the cache.
		/// </summary>
		private Func<T> ValueFactory;

		/// <summary>
		///   The interval of expiration for the value of the item of this type (
		///   <typeparamref name="T"/>
		///   ) cached.
		/// </summary>
		private TimeSpan IntervalExpiration;

		/// <summary>
		///   Whether to use a time-interval for value expiration or follow the regular practices if
		///   an absolute expiration time or sliding expiration time is set.
		/// </summary>
		private bool IsIntervalBased = false;

		/// <summary>
		///   Manages worker threads that execute the <see cref="SetNewValue"/> method at certain intervals.
		/// </summary>
		private Timer IntervalTimer;

		/// <summary>
		///   Guards the first read and the sets of an interval-based value, so that one
		///   <see cref="IntervalTimer"/> is started and the entry is inserted once at a time.
		/// </summary>
		private readonly object IntervalLock = new object();

		/// <summary>
		///   Initializes a new instance of the <see cref="Cache&lt;T&gt;"/> class to be accessed in
		///   the underlying framework's cache by a random set name.
		/// </summary>
		public Cache()
		{
			// A new GUID per instance means two unnamed instances never share an entry, and the
			// value is reachable only through this object.
			this.Name = Guid.NewGuid().ToString();
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="Cache&lt;T&gt;"/> class using a function
		///   that returns an object to be returned as the value when the cache expires at a
		///   specified time interval.
		/// </summary>
		/// <param name="intervalExpiration">The time interval at which to expire the value.</param>
		/// <param name="valueFactory">
		///   The function to be called to return the value of the item when the cache expires.
		/// </param>
		public Cache(TimeSpan intervalExpiration, Func<T> valueFactory)
		{
			this.Name = Guid.NewGuid().ToString();
			this.ValueFactory = valueFactory;
			this.IsIntervalBased = true;
			this.IntervalExpiration = intervalExpiration;
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="Cache&lt;T&gt;"/> class with a sliding
		///   expiration time.
		/// </summary>
		/// <param name="slidingExpiration">
		///   How long to leave the object in the cache without the object being accessed before it
		///   is automatically removed from the cache.
		/// </param>
		public Cache(TimeSpan slidingExpiration)
		{
			this.Name = Guid.NewGuid().ToString();
			this.SlidingExpiration = slidingExpiration;
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="Cache&lt;T&gt;"/> class with an absolute
		///   expiration time.
		/// </summary>
		/// <param name="absoluteExpiration">
		///   The absolute time at which the value expires from the cache and should be removed.
		/// </param>
		public Cache(DateTime absoluteExpiration)
		{
			this.Name = Guid.NewGuid().ToString();
			this.AbsoluteExpiration = absoluteExpiration;
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="Cache&lt;T&gt;"/> class with a specific
		///   name used to access the object in the underlying framework's cache object.
		/// </summary>
		/// <param name="name">
		///   The name used to access the cache item in the underlying framework's cache.
		/// </param>
		public Cache(string name)
		{
			// Instances created with the same name read and write the same cache entry, even when
			// T differs.
			this.Name = name;
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="Cache&lt;T&gt;"/> class  with a specific
		///   name used to access the object in the underlying cache using a function that returns
		///   an object to be returned as the value at a interval time until the cache expires.
		/// </summary>
		/// <param name="name">
		///   The name to be used with the cache object of the underlying framework.
		/// </param>
		/// <param name="intervalExpiration">The time interval at which to expire the value.</param>
		/// <param name="valueFactory">
		///   The function to be called to return the value of the item when the cache expires.
		/// </param>
		public Cache(string name, TimeSpan intervalExpiration, Func<T> valueFactory = null)
		{
			// valueFactory may be null here. Interval mode then only stores the value with no
			// expiry, and no timer is started.
			this.Name = name;
			this.ValueFactory = valueFactory;
			this.IsIntervalBased = true;
			this.IntervalExpiration = intervalExpiration;
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="Cache&lt;T&gt;"/> class with a specific
		///   name used to access the object in the underlying framework's cache object and a
		///   sliding expiration time.
		/// </summary>
		/// <param name="name">
		///   The name used to access the cache item in the underlying framework's cache.
		/// </param>
		/// <param name="slidingExpiration">
		///   How long to leave the object in the cache without the object being accessed before it
		///   is automatically removed from the cache.
		/// </param>
		public Cache(string name, TimeSpan slidingExpiration)
		{
			this.Name = name;
			this.SlidingExpiration = slidingExpiration;
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="Cache&lt;T&gt;"/> class with a specific
		///   name used to access the object in the underlying framework's cache object and an
		///   absolute expiration time.
		/// </summary>
		/// <param name="name">
		///   The name used to access the cache item in the underlying framework's cache.
		/// </param>
		/// <param name="absoluteExpiration">
		///   The absolute time at which the value expires from the cache and should be removed.
		/// </param>
		public Cache(string name, DateTime absoluteExpiration)
		{
			this.Name = name;
			this.AbsoluteExpiration = absoluteExpiration;
		}

		/// <summary>
		///   Callback function to be called each time the cache's <see cref="IntervalTimer"/> completes
		///   it's interval.
		/// </summary>
		/// <param name="stateInfo">Unused parameter required by the <see cref="TimerCallback"/> type.</param>
		private void SetNewValue(object stateInfo)
		{
			// Runs on a timer thread, so it goes through the Value setter and HttpRuntime.Cache
			// rather than depending on a request context. An exception here would end the process,
			// so a factory that throws leaves the last value in place until the next tick.
			try
			{
				this.Value = ValueFactory();
			}
			catch
			{
			}
		}
	}
}
