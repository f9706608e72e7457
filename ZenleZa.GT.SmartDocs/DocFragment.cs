using System;
using System.Xml;
using System.IO;
using ZenleZa.GT.Errors;

namespace ZenleZa.GT.SmartDocs
{
	/// <summary>
	/// DocFragment - klasa odpowiada za fragmenty dokumentów oraz za wyszukiwanie i skrócony ich opis
	/// </summary>
	public class DocFragment : IDocumentFragment
	{
		private string title;			//tytuł szablonu
		private string fileName;		//nazwa pliku szablonu
		private string shortDesc;		//skrócony opis szablonu

		/// <summary>
		/// Konstruktor klasy DocFragment. Inicjalizuje 
		/// pola danymi z pliku przekazanego w parametrze, o ile jest to plik poprawnego formatu
		/// </summary>
		/// <param name="file">nazwa pliku definicji tytułu oraz treści fragmentu</param>
		public DocFragment(string file)
		{
			XmlDocument xmlDoc = new XmlDocument();
			
			//wczytanie danych o fragmęncie z pliku XML
			xmlDoc.Load(file);
			fileName = file;
			// Title and description are read once here, but the content is not kept. A file
			// without root, title or description elements throws here, and the collection then
			// skips it.
			title = xmlDoc["root"]["title"].InnerText;
			shortDesc = xmlDoc["root"]["description"].InnerText;
		}

		
		/// <summary>
		/// Tytuł szablonu
		/// </summary>
		public string Title
		{
			get { return title; }
		}
		/// <summary>
		/// Opis szablonu
		/// </summary>
		public string Description
		{
			get { return shortDesc; }
		}
		/// <summary>
		/// zwraca całą zawartość tekstu wstawianą do dokumentu
		/// </summary>
		public string Content
		{
			// Each read loads the file from disk again, so edits to the template show up, and a
			// file that has since been deleted or broken throws here.
			get
			{
				XmlDocument xmlDoc = new XmlDocument();
			
				//wczytanie danych o fragmęncie z pliku XML
				xmlDoc.Load(fileName);
				return xmlDoc["root"]["content"].InnerText;
			}
		}
	}
	/// <summary>
	/// DocFragmentCollection zawiera szablony dokumentów 
	/// </summary>
	public class DocFragmentCollection
	{
		private DocFragment[] templatesList=null;		//lista zawierająca szablony
		
		/// <summary>
		/// Konstruktor inicjalizuje wszystkie szablony dla dokumentu smartdoc na podstawie plików XML
		/// znajdujących się w katalogu przekazanym jako parametr
		/// </summary>
		/// <param name="smartDocName">nazwa dokumeentu dla którego ładujemy dostępne szablony</param>
		/// <param name="docsPath">katalog na dyskeiu w którym zapisane są definicje wszystkich szablonów</param>
		public DocFragmentCollection(string smartDocName, string docsPath)
		{
			//wczytanie wszystkich funkcji zdefiniowanych jako pliki ddf w katalogu jako szablony dostępne dla dokumentu
			DirectoryInfo di=new DirectoryInfo(docsPath);
			FileInfo[] files=di.GetFiles("*.ddf");
			//tworzenie tablicy szablonów
			templatesList=new DocFragment[files.Length];
			int counter=0;
			//dodawanie wszystkich prawidłowych definicji do listy
			foreach(FileInfo fi in files)
			{
				// Files that fail to load or parse are skipped. Counter then moves only on
				// success, so the array is filled with no gaps from index zero.
				try
				{
					templatesList[counter]=new DocFragment(fi.FullName);
					counter++;
				}
				catch(Exception)
				{}
			}
			// Trims the array to the valid entries so Length never counts null slots. For example,
			// 5 ddf files with 2 broken ones leave an array of 3.
			if(counter<templatesList.Length)
			{
				DocFragment[] validList=new DocFragment[counter];
				Array.Copy(templatesList,validList,counter);
				templatesList=validList;
			}
		}

		/// <summary>
		/// Liczba szablonów w kolekcji
		/// </summary>
		public int Length
		{
			// The null check covers only the field's initial value. After construction the array
			// exists, though it may be empty.
			get { return templatesList==null?0:templatesList.Length;}
		}

		/// <summary>
		/// Indeksator zwraca żądany szablon
		/// </summary>
		public DocFragment this[int index]
		{
			// The index must be from 0 to Length-1. Anything else throws IndexOutOfRangeException.
			get { return templatesList[index]; }
		}
	}
}
