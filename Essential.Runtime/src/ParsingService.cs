using System.IO;
using Essential.Core;
using Essential.Core.Naming;
using Essential.Core.Services;
using Essential.Parser;

namespace Essential.Runtime
{
	/// <summary>
	/// Picks the parser by file extension and names the parsed model's elements; files of any
	/// other kind give null.
	/// </summary>
	public class ParsingService : IParsingService
	{
		#region IParsingService Members

		public IModel Parse(string file, string content, IEditorService editorService)
		{
			return Parse(new ParseInformation { Parser = CreateParser(file), FileName = file, Input = content });
		}

		public IModel Parse(string file, IErrorReporter errorReporter)
		{
			IParser2 parser = CreateParser(file);
			if (parser == null)
			{
				return null;
			}

			return Parse(new ParseInformation { Parser = parser, FileName = file, Input = File.ReadAllText(file), ErrorReporter = errorReporter });
		}

		public void Clear()
		{
		}

		#endregion

		/// <summary>
		/// The cache indexes elements by their ElementInfo, so the model is built here.
		/// </summary>
		private static IModel Parse(ParseInformation info)
		{
			if (info.Parser == null)
			{
				return null;
			}

			var model = info.Parser.Parse(info.FileName, info.Input, info.ErrorReporter) as IModel;
			ModelInfoBuilder.BuildModel(model);
			return model;
		}

		private static IParser2 CreateParser(string file)
		{
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".meta":
				case ".ess":
					return new EssentialParser2();
				case ".trx":
					return new TrxParser2();
				case ".stg":
				case ".sta":
					return new StringTemplateParser2();
				default:
					return null;
			}
		}
	}
}
