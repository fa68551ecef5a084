using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using Forte.Api;
using Hydra.Core;
using Worm;
using Worm.Features;

namespace Hydra.Forte
{
	/// <summary>
	/// Obsługuje dokument posiadający listę wierszy.
	/// </summary>
	/// <typeparam name="TDoc">Typ dokumentu</typeparam>
	/// <typeparam name="TLine">Typ pozycji dokumentu.</typeparam>
	public abstract class LinedDocument<TDoc, TLine> : Document<TDoc> , IHmDocument, ILinedDocument, INativeFeatures	where TDoc : LinedDocument<TDoc, TLine>, new()
		where TLine : DocumentLine<TDoc, TLine>, IDocumentLine, new()
	{
		private IStore _store;
		private DbSet<TLine> _lines;

		#region FieldWrappers
		/// <summary>
		/// Termin realizacji dokumentu.
		/// </summary>
		[DbField("termin")]
		public virtual DateTime Term {get;set;}

		/// <summary>
		/// Id magazynu przypisanego do dokumentu.
		/// </summary>
		[DbField("magazyn")]
		public int StoreId {get;set;}
		#endregion

		/// <summary>
		/// Informuje dokument w którym magazynie dokument actual zostawł wykonany.
		/// </summary>
		public IStore Store
		{
			get { return _store ?? ( _store = DbObject<Store>.GetOrCreate( StoreId ) ); }
			set
			{
				_store = value;
				StoreId = _store.Id;
			}
		}

		/// <summary>
		/// Pozycje w dokumencie
		/// </summary>
		public DbSet<TLine> Lines
		{
			get
			{
				return _lines ?? ( _lines = Factory.GetTableAdapter<TLine>().Where(

						              (line ) => line.DocumentId == this.Id
					              ).OrderBy(
						              (line ) => line.OrdinalNo
					              ).Load() );
			}
		}

#region Implementacja ILinedDocument
		IEnumerable<IDocumentLine> ILinedDocument.Lines
		{
			get
			{
				return Lines;
			}
		}

		/// <summary>
		/// Zapisuje dokument wraz z pozycjami.
		/// </summary>
		/// <returns>Informuje czy dokument jest poprawny (wszystkie pola ustawione prawidłowo).</returns>
		public override Result Save()
		{
			return Save( false );
		}

		/// <summary>
		/// Wystawia dokument do bufora.
		/// </summary>
		public Result SaveToBuffer()
		{
			return Save(true);
		}

		private Result Save( bool buffer )
		{
			var result = new Result();
			if ( ForteSession.Current == null )
			{
				return result.AddError("Brak otwartej sesji Forte.");
			}

			var creator = new DocumentCreator( ForteSession.ForteApp.CFactory);
			CreateDocSection(creator);
			CreateLinesSection(creator);

			ILinedDocument doc = IssueBuffer(creator);
			if ( doc == null )
			{
			      result.AddError( "Nie udało się wystawić dokumentu do bufora." );
			      result.Append( creator.GetSystemMessages());
		   }
		   else
		   {
			   if(!buffer)
			    Issue(creator, doc, result);

			   if ( result.Succeed )
				   result.Data = doc.Id;
		   }

		   creator.ClearIoRec();
		   return result;
		}

		private void Issue(DocumentCreator creator, ILinedDocument doc, Result result )
		{
			if ( creator.Confirm( Base , doc.Id ) == 0 )
			{
				creator.AddSystemError( result, "Nie udało się wystawić dokumentu '" + DocumentDef.Shortcut + "=" + doc.Shortcut + "'." +
												" Dokument jest w buforze spróbuj wystawić go ręcznie." );
				}
			else
			{
				doc.Reload( true );
				AfterIssue(creator, doc, result);
			}
		}

		/// <summary>
		/// Metoda wywoływana po wystawieniu dokumentu w Forte.
		/// </summary>
		protected virtual void AfterIssue(DocumentCreator creator, ILinedDocument doc, Result result)
		{

		}

		private ILinedDocument IssueBuffer(DocumentCreator creator)
		{
			return DbObject<TDoc>.Get( creator.Import( Base ) );
		}

		private void CreateLinesSection( DocumentCreator creator )
		{
			foreach ( var line in Lines )
			{
				var curLine = line;
				creator.CreateLineSec( () => CreateLineSection( creator, curLine ) );
			}
		}

		/// <summary>
		/// Metoda wołana w celu utworzenia segmentu z pozycjami dokumentu. Wywoływana po utworzeniu segmentu.
		/// </summary>
		/// <param name="creator">Segment wiersza</param>
		/// <param name="line">Pozycja</param>
		protected virtual void CreateLineSection( DocumentCreator creator, TLine line )
		{
			creator.SetLineBaseAttr( line.Article.Shortcut, line.Quantity, line.Um, line.Description );
		}

		/// <summary>
		/// Metoda wołana w celu utworzenia segmentu dokumentu
		/// </summary>
		/// <param name="creator">Segment nagłówka.</param>
		protected virtual void CreateDocSection( DocumentCreator creator )
		{
			creator.SetDocumentBaseAtrr(DocumentDefShortcut, SeriesDefShortcut, Store.Shortcut ,Description, Note.Text, Marker );
			if (ContractorId > 0)
				CreateContractorSection( creator );
		}

		/// <summary>
		/// Metoda wołana po przypisaniu danych dokumentu w celu przetworzenia danych kontrahenta.
		/// </summary>
		/// <param name="creator">Segment nagłówka dokumentu.</param>
		protected virtual void CreateContractorSection ( DocumentCreator creator )
		{
			creator.CreateContractorSection( Contractor.Shortcut );
		}
#endregion

#region ForteNativefeature

		private ForteFeatureSet _nativeFeatures;
		/// <summary>
		/// Właściwe dla danego dokumentu forty
		/// </summary>
		public IFeatureSet NativeFeatures
		{
			get	{ return _nativeFeatures ?? ( _nativeFeatures = new ForteFeatureSet( this,  Document<TDoc>.Adapter.ObjectType ) );	}
		}
#endregion
	}
}
