/*
 * Describes the two supported Office hosts, Word and Excel, as fixed instances. Each carries a
 * display name, a help link from resources and the add-in folders under the user's roaming and
 * local application data. The private constructor makes WORD and EXCEL the only instances.
 */
using System;
using System.IO;
using BrataTo.Common.Properties;

namespace BrataTo.Common.Controls
{
	public sealed class OfficeApp
	{
		private const string WORD_NAME = "Microsoft Word";
		private const string EXCEL_NAME = "Microsoft Excel";
		private const string WORD_ADDIN_PATH = @"BrataTo\Word";
		private const string EXCEL_ADDIN_PATH = @"BrataTo\Excel";
		private const string COMPANY_NAME = "SELDENO";

		public string Name { get; }
		public string HelpLink { get; }
		public string RemoteUserFolderPath { get; }
		public string LocalUserFolderPath { get; }


		private OfficeApp(string name, string helpLink, string addinPath)
		{
			Name = name;
			HelpLink = helpLink;
			// For Word this gives SELDENO\BrataTo\Word, placed under both the roaming and the
			// local application data folders.
			string appAddinFolder = Path.Combine(COMPANY_NAME, addinPath);
			RemoteUserFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appAddinFolder);
			LocalUserFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appAddinFolder);
		}

		/// <summary>
		/// Both instances are built when the class is first used. The folder paths are resolved
		/// then for the current user and never change afterwards.
		/// </summary>
		public static readonly OfficeApp WORD = new OfficeApp(WORD_NAME, Resources.WordHelpYoutubeLink, WORD_ADDIN_PATH);
		public static readonly OfficeApp EXCEL = new OfficeApp(EXCEL_NAME, Resources.ExcelHelpYoutubeLink, EXCEL_ADDIN_PATH);
	}
}
