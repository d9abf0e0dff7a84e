using System;
using Dalronia.MergeSplitPDF;

namespace MergeSplit
{
	/// <summary>
	/// Merges PDF files into one, or splits pages out of one, through the public API:
	///   merge OUTPUT INPUT1 INPUT2 ...
	///   split INPUT RANGE OUTPUT      (RANGE such as 1-3,7)
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			PDFEngine engine = new PDFEngine();
			PDFLog log = new PDFLog();

			if (args.Length >= 3 && args[0] == "merge")
			{
				PDFDestination destination = engine.CreateDestination();
				for (int i = 2; i < args.Length; i++)
				{
					PDFSource source = engine.OpenSource(args[i]);
					destination.Merge(source, log, 1.0 / (args.Length - 2));
					source.Close();
				}
				destination.Save(args[1], log);
				Console.WriteLine("{0}: {1} pages", args[1], destination.PageCount);
				destination.Close();
				return 0;
			}

			if (args.Length == 4 && args[0] == "split")
			{
				PDFSource source = engine.OpenSource(args[1]);
				PDFDestination destination = source.Split(args[2], log, 1);
				destination.Save(args[3], log);
				Console.WriteLine("{0}: {1} pages", args[3], destination.PageCount);
				destination.Close();
				source.Close();
				return 0;
			}

			Console.Error.WriteLine("usage: merge OUTPUT INPUT1 INPUT2 ... | split INPUT RANGE OUTPUT");
			return 2;
		}
	}
}
