/*
 * Builds OLE DB SQL that returns one page of rows from a table, and runs it through DataHandler.
 * GetDataPage first calls GetRecordCount, which runs a COUNT over the primary key with the filter
 * applied. It then clamps the requested page into range, turns it into a 1-based start row, and
 * gets the page query from GetPagedQuerySql. Later pages skip earlier rows by leaving out, with
 * NOT IN, the keys of the first startRow-1 sorted rows, then bring the next pageSize keys back to
 * the table by a join or an IN. The DataTable it returns carries paging facts in its
 * ExtendedProperties.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace RalreLor.ContactBook
{
	public class OleDbDataPaging
	{
		/// <summary>
		/// Filter and sort are pasted into the SQL as they are, without the WHERE and ORDER BY
		/// keywords. Columns is inserted as given, while table and PK are put in square brackets
		/// everywhere except the first-page query.
		/// </summary>
		private string _table, _columns, _PK, _filter, _sort;
        /// <summary>
        /// Chooses the INNER JOIN form over the IN form for pages after the first, and is read on
        /// every GetDataPage call.
        /// </summary>
        private bool _usingJointSql = true;

        public OleDbDataPaging(string table, string columns, string PK, string filter, string sort)
		{
			_table = table;
			_columns = columns;
			_PK = PK;
			_filter = filter;
			_sort = sort;
		}

        // For pages after the first, if _usingJointSql = true, then query strings are:
        //     SELECT [Column,...] FROM 
        //        ( SELECT TOP [Page Size] [PK] AS PK_OUT FROM [Table] WHERE [PK] NOT IN 
        //            ( SELECT TOP [Start Row-1] [PK] FROM [Table] [FILTER] [SORT] )
        //            [FILTER] [SORT]
        //        )  
        //        AS TAB_OUT INNER JOIN [Table] 
        //        ON TAB_OUT.PK_OUT = [Table].[PK] [SORT]
        // Else query strings are:
        //     SELECT [Column,...] FROM [Table] WHERE [PK] IN 
        //        ( SELECT TOP [Page Size] [PK] AS PK_OUT FROM [Table] WHERE [PK] NOT IN 
        //            ( SELECT TOP [Start Row-1] [PK] FROM [Table] [FILTER] [SORT] )
		//          [FILTER] [SORT] ) 
        //        [FILTER] [SORT]
        public bool UsingJointSql
        {
            get { return _usingJointSql; }
            set { _usingJointSql = value; }
        }

		public string Table
		{
			get{ return _table; }
			set{ _table = value; }
		}
		
		public string Columns
		{
			get{ return _columns; }
			set{ _columns = value; }
		}

		public string PK
		{
			get{ return _PK; }
			set{ _PK = value; }
		}

		public string Filter
		{
			get{ return _filter; }
			set{ _filter = value; }
		}

		public string Sort
		{
			get{ return _sort; }
			set{ _sort = value; }
		}

		private string GetCountSql()
		{
			// A blank filter drops the WHERE clause, so the count then covers the whole table.
			string sqlBase = @"SELECT Count([{0}]) FROM [{1}]" + (IsEmptyString(_filter) ? "" : (" WHERE " + _filter));
			return string.Format(sqlBase, _PK, _table);
		}

		private string GetPagedQuerySql(int startRow, int pageSize, bool jointSql)
		{
			string strSql;
            // GetDataPage always passes pageIndex*pageSize+1, so this holds only for the first
            // page. For example, with pageSize 10 the start rows are 1, 11, 21, and 11 > 10 takes
            // the else branch.
            if(startRow <= pageSize)
            {
                // On the first page a plain TOP query with the filter and sort is enough, because
                // no rows need skipping.
                string strSqlBase = "SELECT TOP {0} {1} FROM {2}\n" + (IsEmptyString(_filter) ? "" : (" WHERE " + _filter)) + (IsEmptyString(_sort) ? "" : (" ORDER BY " + _sort));
                strSql = string.Format(strSqlBase, pageSize, _columns, _table);
            }
            else
            {
                // Keys of the rows before this page, in sort order. For example, page index 2 of
                // size 10 gives startRow 21 and so TOP 20.
                string pk_in = @"SELECT TOP {0} [{1}] FROM [{2}]" + (IsEmptyString(_filter) ? "" : (" WHERE " + _filter)) + (IsEmptyString(_sort) ? "" : (" ORDER BY " + _sort));
                pk_in = string.Format(pk_in, startRow - 1, _PK, _table);

                // The next pageSize keys outside that set. The filter and sort match the inner
                // query so both TOP selections see the same order, and the filter is ANDed after
                // the NOT IN.
                string pk_out = "SELECT TOP {0} [{1}] AS PK_OUT FROM [{2}] WHERE [{1}] NOT IN \n({3})\n" + (IsEmptyString(_filter) ? "" : (" AND (" + _filter + ")")) + (IsEmptyString(_sort) ? "" : (" ORDER BY " + _sort));
                pk_out = string.Format(pk_out, pageSize, _PK, _table, pk_in);

                if(jointSql)
                {
                    // The sort is applied again because a join has no guaranteed order without
                    // ORDER BY. The filter is not repeated, since the page keys already passed it.
                    string strSqlBase = "SELECT {0} FROM \n({1})\n AS TAB_OUT INNER JOIN [{2}] ON TAB_OUT.PK_OUT = [{2}].[{3}]" + (IsEmptyString(_sort) ? "" : (" ORDER BY " + _sort));
                    strSql = string.Format(strSqlBase, _columns, pk_out, _table, _PK);
                }
                else
                {
                    // The IN form repeats both the filter and the sort on the outer query.
                    string strSqlBase = "SELECT {0} FROM [{1}] WHERE [{2}] IN \n({3})\n" + (IsEmptyString(_filter) ? "" : (" AND (" + _filter + ")")) + (IsEmptyString(_sort) ? "" : (" ORDER BY " + _sort));
                    strSql = string.Format(strSqlBase, _columns, _table, _PK, pk_out);
                }
            }

			return strSql;
		}

		private bool IsEmptyString(string strValue)
		{
			// Null, empty and whitespace-only strings all count as empty.
			if (strValue == null || strValue == string.Empty || strValue.Trim().Length == 0)
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// pageIndex is 0-based and is clamped rather than rejected: a negative index becomes 0,
		/// and one past the end becomes the last page.
		/// </summary>
		public DataTable GetDataPage(int pageIndex, int pageSize)
		{
			if(IsEmptyString(_table) || IsEmptyString(_columns) || IsEmptyString(_PK))
				ThrowException("必须指定主表名称(Table)、查询返回的列(Columns)和主键列名(PK)。");
			if(pageSize <= 0)
				ThrowException("指定的分页大小必须大于零。");						
			
			// A value of -1 means the count query returned null or DBNull.
			int recordCount = GetRecordCount();
			int startRow = 1, pageCount = 0;

			string sql = "";
			DataTable dtPagedData = new DataTable();

            // Error
            if (recordCount < 0)
                ThrowException("你指定的查询参数有误。");
            
            // Has Data
            else if (recordCount > 0)
			{
                // For example, 25 records at page size 10 gives 2.5, which rounds up to 3 pages.
                // Multiplying by 1.0 avoids integer division.
                pageCount = (int)Math.Ceiling(recordCount * 1.0 / pageSize);

                if (pageIndex < 0)
                    pageIndex = 0;

                if(pageIndex > pageCount - 1)
                    pageIndex = pageCount - 1;

                // For example, pageIndex 2 with pageSize 10 gives startRow 21.
                startRow = pageIndex * pageSize + 1;
				sql = GetPagedQuerySql(startRow, pageSize, _usingJointSql);
				dtPagedData = DataHandler.QueryDataTable(sql);
				if (dtPagedData == null)
					ThrowException("你指定的查询参数有误。");
				ApplyExtendedProperties(dtPagedData, pageIndex, pageSize, pageCount, recordCount, sql);
			}

            // No Data
            else
            {
                // With no rows, the empty DataTable is returned without running a query, but it
                // still records PageCount 0 and the first-page SQL.
                sql = GetPagedQuerySql(startRow, pageSize, _usingJointSql);
                ApplyExtendedProperties(dtPagedData, pageIndex, pageSize, pageCount, recordCount, sql);
            }
						
			return dtPagedData;
		}

		private void ApplyExtendedProperties(DataTable dtPagedData, int pageIndex, int pageSize, int pageCount, int recordCount, string queryText)
		{
			dtPagedData.ExtendedProperties["PageIndex"] = pageIndex;
			dtPagedData.ExtendedProperties["PageSize"] = pageSize;
			dtPagedData.ExtendedProperties["PageCount"] = pageCount;
			dtPagedData.ExtendedProperties["RecordCount"] = recordCount;
			dtPagedData.ExtendedProperties["QueryText"] = queryText;
		}

		private void ThrowException(string exMessage)
		{
			throw new Exception(exMessage);
		}

		/// <summary>
		/// The cast requires the scalar to come back as a boxed Int32, or it throws
		/// InvalidCastException.
		/// </summary>
		public int GetRecordCount()
		{
			object o = DataHandler.QueryScalar(GetCountSql());
			if(o == null || o == DBNull.Value)
				return -1;
			else
				return (int)o;
		}
		
	}
}
