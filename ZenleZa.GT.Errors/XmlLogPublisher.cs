/*
 * Appends exceptions to an XML log file under an errorlog root, one exception element per call,
 * with message, origin, type name and local time as attributes. Each Publish reloads the file,
 * adds the entry and saves the whole document back, keeping only the path and origin between
 * calls.
 */
using System;
using System.Xml;
using System.IO;
namespace ZenleZa.GT.Errors
{
	public class XmlLogPublisher : IExceptionPublisher
	{
    private string	LogFileName;
    private string	OriginID;
    public XmlLogPublisher(string originID, string logFile, bool reset)
    {
      OriginID				= originID;
      LogFileName			= logFile;
      // With reset set, an existing log is deleted, so the first Publish starts a new file.
      if (reset && File.Exists(LogFileName))
        File.Delete(LogFileName);
    }
    public void Publish(Exception exc)
    {
      XmlDocument	load = new XmlDocument();
      load.XmlResolver = null;
      XmlElement	main;

      if (!File.Exists(LogFileName))
      {
        FileStream	fs = File.Create(LogFileName);
        fs.Close();
        main = load.CreateElement("errorlog");
        load.AppendChild(main);
      }
      else
      {
        try
        {
          load.Load(LogFileName);
          main = load["errorlog"];
        }
        catch(Exception)
        {
          // An unreadable or malformed file is replaced by a fresh document, so its earlier
          // entries are lost on save.
          main = load.CreateElement("errorlog");
          load.AppendChild(main);
        }
      }
      AddExceptionInfo(exc, main, load);
      load.Save(LogFileName);
    }
    private void AddExceptionInfo(Exception exc, XmlElement root, XmlDocument doc)
    {
      XmlElement exception = doc.CreateElement("exception");

      //attr:  msg
      XmlAttribute attr = doc.CreateAttribute("msg");
      attr.Value = exc.Message;
      exception.Attributes.Append(attr);
      //attr:  from
      attr = doc.CreateAttribute("from");
      attr.Value = OriginID;
      exception.Attributes.Append(attr);
      //attr:  type
      attr = doc.CreateAttribute("type");
      attr.Value = exc.GetType().ToString();
      exception.Attributes.Append(attr);
      //attr:  when
      attr = doc.CreateAttribute("when");
      attr.Value = DateTime.Now.ToString("G");
      exception.Attributes.Append(attr);
      //inner exception
      if (exc.InnerException != null)
      {
        // Recursion nests each inner exception inside its outer element, so A wrapping B yields
        // exception A containing exception B.
        AddExceptionInfo(exc.InnerException, exception, doc);
      }
      root.AppendChild(exception);
    }
	}
}
