/*
 * Implements the publisher interface with a Publish that discards every exception.
 */
using System;
namespace ZenleZa.GT.Errors {
	public class DebugPublisher : IExceptionPublisher
	{
    public void Publish(Exception exc){}
	}
}
