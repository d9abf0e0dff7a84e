namespace Dalronia.MergeSplitPDF
{
	/// <summary>
	/// The log of merge, split and save calls: their stages, progress, messages and errors.
	/// </summary>
	public class PDFLog
	{
		private readonly Log log = new Log();

		internal Log InnerLog
		{
			get { return log; }
		}
	}
}
