using System;
using Forte.Api;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Klasa obsługująca sesję z danymi Forte.
	/// </summary>
	public sealed class ForteSession : IDisposable
	{
		[ThreadStatic]
		private static ForteApp _forteApp;
		/// <summary>
		/// Otwiera sesję Forte i loguje użytkownika.
		/// </summary>
		/// <param name="credential">Obiket przekazujący dane dł połączenia.</param>
		/// <param name="result">Wynik inicjalizacji połączenia.</param>
		public ForteSession( SessionCredential credential, Result result)
		{
			result.Append( ForteApp.Initialize() );
			if ( result.Succeed )
				result.Append( ForteApp.LogOn( Factory.Provider.ConnectParams.Server, credential.Company, credential.User, credential.Password ) );
		}

		/// <summary>
		/// Aplikacja Forte.
		/// </summary>
		public static ForteApp ForteApp
		{
			get
			{
				return _forteApp ?? ( _forteApp = new ForteApp( 1 ) );
			}
		}

#region Implementacja IDisosable
		/// <summary>
		/// Metoda zamykająca sesję forte.
		/// </summary>
		public void Dispose()
		{
			Current = null;
			_forteApp?.Cleanup();
			_forteApp = null;
		}

		/// <summary>
		/// Bieżąca sesja forte w wątku.
		/// </summary>
		[ThreadStatic]
		public static ForteSession Current;
#endregion
	}
}
