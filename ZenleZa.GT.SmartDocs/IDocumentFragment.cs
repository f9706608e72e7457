/*
 * Describes a document fragment by its title, description and content strings.
 */
namespace ZenleZa.GT.SmartDocs
{
	public interface IDocumentFragment
	{
		string Title {get;}
		string Description {get;}
		string Content {get;}
	}	
}
