/*
 * Keeps a list of publishers and passes each exception given to Publish to all of them, in the
 * order they were appended.
 */
using System;
using System.Collections;
namespace ZenleZa.GT.Errors
{
	public class ExceptionManager
	{
    #region Attributes
    private ArrayList	pubsList;
    #endregion
    public ExceptionManager()
    {
      pubsList = new ArrayList();
    }

    #region Operations
    /// <summary>
    /// Duplicates are not checked, so a publisher appended twice receives each exception twice.
    /// </summary>
    public void Append(IExceptionPublisher pub)
    {
      pubsList.Add(pub);
    }
    public void Remove(IExceptionPublisher pub)
    {
      if (pubsList.Contains(pub)) pubsList.Remove(pub);
    }
    public void Publish(Exception exc)
    {
      foreach (IExceptionPublisher pub in pubsList)
        pub.Publish(exc);
    }
    public void Publish(Exception exc, IExceptionPublisher pub)
    {
      pub.Publish(exc);
    }
    #endregion
	}
}
