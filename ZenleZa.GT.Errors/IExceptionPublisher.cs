/*
 * Declares the one call that each exception sink implements for the manager to invoke.
 */
using System;
namespace ZenleZa.GT.Errors
{
	public interface IExceptionPublisher
	{
    void Publish(Exception exc);
	}
}
