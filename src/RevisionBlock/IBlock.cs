using System;
using System.Collections.Generic;

namespace InventorServiceWrapper.RevisionBlock
{
	/// <summary>
	/// This class exposes the Revision Block interfaces.
	/// </summary>
    public interface IBlock
    {
		/// <summary>
		/// Column titles collection.
		/// It is expected each row has the same count as ColumnHeaders.
		/// </summary>
		List<string> ColumnHeaders { get; }

		/// <summary>
		/// Row data collection.
		/// It is expected there is no common key between two rows, or it will fail at the Dictionary.Add operation.
		/// It is expected all that rows have the same count as ColumnHeaders.
		/// </summary>
		List<Tuple<Dictionary<string, string>, bool>> Rows { get; }

		/// <summary>
		/// Size (width &amp; height) of Revision Block
		/// </summary>
		Pair<double, double> Size { get; }

		/// <summary>
		/// Get/set the position of top-left corner.
		/// </summary>
		Pair<double, double> Position { get; set; }

		/// <summary>
		/// Append new row upon the existing set.
		/// </summary>
		void AppendRow(Dictionary<string, string> data);

		/// <summary>
		/// Delete an existing row.
		/// </summary>
		void DeleteRow(int index);

		/// <summary>
		/// Update an existing row.
		/// </summary>
		/// <returns>
		/// True if updated, false if no update.
		/// </returns>
		bool UpdateRow(int index, Dictionary<string, string> data);

		/// <summary>
		/// Update Revision Block.
		/// </summary>
		bool Update(UpdateContext context);

		/// <summary>
		/// Clear the existing Revision Block. All rows, except from the identifier column, are cleared.
		/// </summary>
		/// <returns>
		/// True if update is performed, false if update is not needed.
		/// </returns>
		bool Clear(List<string> mappedColumns);
    }
}
