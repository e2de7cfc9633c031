// Part of the stand-in for Visual Studio, which cannot run here: hands a caller the EnvDTE or Office
// interface that it asks for, each call answered by the member of the same name on a plain stand-in object.
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudio
{
	/// <summary>Answers the calls made on an interface with the members of the same name on a plain object</summary>
	public class Adapter : RealProxy
	{
		/// The plain object that answers the calls
		readonly object	_target;

		Adapter(Type type, object target) : base(type)
		{
			_target	=	target;
		}

		/// <summary>Gives the plain object as the interface T</summary>
		public static T As<T>(object target)
		{
			return (T)new Adapter(typeof(T), target).GetTransparentProxy();
		}

		/// <summary>Calls the member of the same name, handing plain objects in and interfaces out</summary>
		public override IMessage Invoke(IMessage message)
		{
			IMethodCallMessage	call	=	(IMethodCallMessage)message;
			object[]			args	=	Array.ConvertAll(call.Args, Unwrap);
			try
			{
				object	result	=	_target.GetType().GetMethod(call.MethodName).Invoke(_target, args);
				Type	type	=	((MethodInfo)call.MethodBase).ReturnType;
				if(null != result && type.IsInterface && !type.IsInstanceOfType(result))
					result	=	new Adapter(type, result).GetTransparentProxy();
				return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
			}
			catch(TargetInvocationException ex)
			{
				return new ReturnMessage(ex.InnerException, call);
			}
		}

		/// <summary>Gives the plain object behind an adapted one</summary>
		static object Unwrap(object value)
		{
			Adapter	adapter	=	null != value && RemotingServices.IsTransparentProxy(value) ? RemotingServices.GetRealProxy(value) as Adapter : null;
			return null != adapter ? adapter._target : value;
		}
	}
}
