/*
 * Publishes ProtectedEventHandler delegates with zero to four arguments by calling each subscriber
 * in the invocation list one at a time. A subscriber that throws does not stop the ones after it:
 * its exception is caught and stored. After the last subscriber has run, all stored exceptions are
 * thrown together in one ReadOnlyExceptionCollection. A null handler means nobody subscribed, and
 * publishing then does nothing. Each data argument's type is constrained to be, or derive from,
 * the matching handler parameter type, so callers can pass more specific values.
 */
namespace Brimeto.Empower.Hub.Extensions
{
	using System;
	using System.Collections.Generic;

	public static class ProtectedEventHandlerExtensions
	{
		/// <summary>
		/// Example: with subscribers A, B, C where B throws, A and C still run, and the caller then
		/// receives one ReadOnlyExceptionCollection holding B's exception.
		/// </summary>
		public static void Publish(this ProtectedEventHandler handler)
		{
			// An event with no subscribers holds a null delegate, so there is nothing to call.
			if (handler == null)
			{
				return;
			}

			var invocationList = handler.GetInvocationList();
			if (invocationList == null)
			{
				return;
			}

			// Created lazily, so a publish where nobody throws allocates no list.
			List<Exception> possibleExceptionList = null;
			// Calling each delegate separately rather than the combined delegate keeps one
			// throwing subscriber from skipping the rest.
			foreach (ProtectedEventHandler singleHandler in invocationList)
			{
				try
				{
					singleHandler();
				}
				catch (Exception ex)
				{
					if (possibleExceptionList == null)
					{
						possibleExceptionList = new List<Exception>();
					}

					possibleExceptionList.Add(ex);
				}
			}

			// Thrown only after every subscriber has been called, with the failures in the order
			// they happened.
			if (possibleExceptionList != null)
			{
				throw new ReadOnlyExceptionCollection(possibleExceptionList);
			}
		}

		/// <summary>
		/// Passes the same data value, typed as its handlerType base, to every subscriber.
		/// </summary>
		public static void Publish<handlerType, dataType>(this ProtectedEventHandler<handlerType> handler, dataType data) where dataType : handlerType
		{
			if (handler == null)
			{
				return;
			}

			var invocationList = handler.GetInvocationList();
			if (invocationList == null)
			{
				return;
			}

			List<Exception> possibleExceptionList = null;
			foreach (ProtectedEventHandler<handlerType> singleHandler in invocationList)
			{
				try
				{
					singleHandler(data);
				}
				catch (Exception ex)
				{
					if (possibleExceptionList == null)
					{
						possibleExceptionList = new List<Exception>();
					}

					possibleExceptionList.Add(ex);
				}
			}

			if (possibleExceptionList != null)
			{
				throw new ReadOnlyExceptionCollection(possibleExceptionList);
			}
		}

		/// <summary>
		/// Two-argument form; both values go unchanged to every subscriber, and failures are
		/// collected the same way.
		/// </summary>
		public static void Publish<handlerType1, handlerType2, dataType1, dataType2>(this ProtectedEventHandler<handlerType1, handlerType2> handler, dataType1 data1, dataType2 data2)
			where dataType1 : handlerType1 where dataType2 : handlerType2
		{
			if (handler == null)
			{
				return;
			}

			var invocationList = handler.GetInvocationList();
			if (invocationList == null)
			{
				return;
			}

			List<Exception> possibleExceptionList = null;
			foreach (ProtectedEventHandler<handlerType1, handlerType2> singleHandler in invocationList)
			{
				try
				{
					singleHandler(data1, data2);
				}
				catch (Exception ex)
				{
					if (possibleExceptionList == null)
					{
						possibleExceptionList = new List<Exception>();
					}

					possibleExceptionList.Add(ex);
				}
			}

			if (possibleExceptionList != null)
			{
				throw new ReadOnlyExceptionCollection(possibleExceptionList);
			}
		}

		/// <summary>
		/// Three-argument form with the same call-all-then-throw behaviour.
		/// </summary>
		public static void Publish<handlerType1, handlerType2, handlerType3, dataType1, dataType2, dataType3>(this ProtectedEventHandler<handlerType1, handlerType2, handlerType3> handler, dataType1 data1, dataType2 data2, dataType3 data3)
			where dataType1 : handlerType1 where dataType2 : handlerType2 where dataType3 : handlerType3
		{
			if (handler == null)
			{
				return;
			}

			var invocationList = handler.GetInvocationList();
			if (invocationList == null)
			{
				return;
			}

			List<Exception> possibleExceptionList = null;
			foreach (ProtectedEventHandler<handlerType1, handlerType2, handlerType3> singleHandler in invocationList)
			{
				try
				{
					singleHandler(data1, data2, data3);
				}
				catch (Exception ex)
				{
					if (possibleExceptionList == null)
					{
						possibleExceptionList = new List<Exception>();
					}

					possibleExceptionList.Add(ex);
				}
			}

			if (possibleExceptionList != null)
			{
				throw new ReadOnlyExceptionCollection(possibleExceptionList);
			}
		}

		/// <summary>
		/// Four-argument form with the same call-all-then-throw behaviour.
		/// </summary>
		public static void Publish<handlerType1, handlerType2, handlerType3, handlerType4, dataType1, dataType2, dataType3, dataType4>(this ProtectedEventHandler<handlerType1, handlerType2, handlerType3, handlerType4> handler, dataType1 data1, dataType2 data2, dataType3 data3, dataType4 data4)
			where dataType1 : handlerType1 where dataType2 : handlerType2 where dataType3 : handlerType3 where dataType4 : handlerType4
		{
			if (handler == null)
			{
				return;
			}

			var invocationList = handler.GetInvocationList();
			if (invocationList == null)
			{
				return;
			}

			List<Exception> possibleExceptionList = null;
			foreach (ProtectedEventHandler<handlerType1, handlerType2, handlerType3, handlerType4> singleHandler in invocationList)
			{
				try
				{
					singleHandler(data1, data2, data3, data4);
				}
				catch (Exception ex)
				{
					if (possibleExceptionList == null)
					{
						possibleExceptionList = new List<Exception>();
					}

					possibleExceptionList.Add(ex);
				}
			}

			if (possibleExceptionList != null)
			{
				throw new ReadOnlyExceptionCollection(possibleExceptionList);
			}
		}
	}
}
