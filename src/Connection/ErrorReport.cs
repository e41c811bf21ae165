using VALVAVEL.Core.Diagnostics.LoggingV4;
using System;
using System.Globalization;
using Lannetra.Service.Intranet.SecureHttp;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Klasse erstellt um Fehlermeldungen zu behandeln / weiterzuleiten.
	/// </summary>
	public static class ErrorReport
	{
		/// <summary>
		/// Erstellt eine MyCenterServerException und JSON serielisiert sie.
		/// </summary>
		/// <param name="ex">Exception</param>
		/// <param name="uniqueInfo">Unique Information</param>
		/// <returns>Gibt serielisiertes JSON zurück.</returns>
		private static string AssertOnClient(Exception ex, string uniqueInfo)
		{
			// Both StackTrace and Text are overwritten with uniqueInfo, so the client gets the
			// timestamped summary rather than the raw trace.
			return SecureHttpImpl.SerializeToJson(new MyCenterServerException(ex, ExceptionTarget.ShowToast) { StackTrace = uniqueInfo, Text = uniqueInfo });
		}

		private static void LogStacktrace<T>(Exception ex , string uniqueInfo, string url)
		{
			// A null exception writes nothing, though callers still build uniqueInfo before this
			// check.
			if (ex != null)
			{

				// The same error is logged twice, once under ConnectionManager and once under the
				// caller's type T; both pass the URL through DoNotLogUsersPassword first.
				Log<ConnectionManager>.Error(CultureInfo.InvariantCulture, $"{uniqueInfo} bei <{DoNotLogUsersPassword(url)}>", ex);
				Log<T>.Error($"MyCenterServerException {ex.Message} bei <{DoNotLogUsersPassword(url)}> {ex.StackTrace}", ex);
				Console.Write(uniqueInfo + ex.Message +ex.StackTrace);
			}
		}

		/// <summary>
		/// Gibt auf jeden Fall url ohne Passwort-Info zurück.
		/// </summary>
		/// <param name="url"></param>
		/// <returns>lässt Passwort Info weg.</returns>
		private static string DoNotLogUsersPassword(string url)
		{
			// Only URLs containing "password?old" are masked, and then the whole URL is replaced,
			// so no part of the query string reaches the log. A null url throws here.
			if (url.Contains("password?old"))
			{
				return "/password?old=&new= ********* ect";
			}
			else
			{
				return url;
			}
		}

		/// <summary>
		/// Bildet einen darstellungsfähigen String aus Exception und DateTimeString.
		/// </summary>
		/// <param name="ex">Exception</param>
		/// <param name="dateForUnique">DateTime als String</param>
		/// <returns>eindeutigen String</returns>
		private static string UniqueErrorInformation(Exception ex, string dateForUnique)
		{
			// Relies on the default ToString of MyCenterServerException, which gives the type name
			// rather than its Text.
			return "Fehlermeldung vom " + dateForUnique + ": " +  new MyCenterServerException(ex, ExceptionTarget.ShowToast);
		}

		/// <summary>
		/// Generiert aktuelles Datum im deutschen Format (de-DE)
		/// </summary>
		/// <returns>aktuelles Datum im deutschen Format (de-DE)</returns>
		private static string DateForUnique()
		{
			// Uses a fixed de-DE culture and local server time, so the timestamp format does not
			// depend on the host's regional settings.
			var cultureInfo = new CultureInfo("de-DE");
			return DateTime.Now.ToString(cultureInfo);
		}

		/// <summary>
		/// Behandelt die Fehlermeldungen des Servers und deren Generierung, generiert die Antwort an den Client.
		/// </summary>
		/// <param name="ex">Fehlermeldung</param>
		public static void HandleServerClientError<T>(Exception ex, string url)
		{
			// The timestamp is taken once, so both log entries carry the same value.
			var dateForUnique = DateForUnique();
			var uniqueInfo = UniqueErrorInformation(ex, dateForUnique);
			LogStacktrace<T>(ex, uniqueInfo, url);
		}
	}
}
