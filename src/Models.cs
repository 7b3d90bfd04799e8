/*
 * Defines the three app safety groups and the page contracts for search and language refresh.
 */
namespace Bloatynosy;

internal enum AppSafety { Personal, Candidate, Protected }

internal interface ISearchablePage { string SearchHintKey { get; } void OnSearch(string text); }
internal interface ITranslated { void RefreshLanguage(); }
