/*
 * Treats issues as equal when work order and description match; the constant hash leaves all
 * grouping to Equals.
 */
using System.Collections.Generic;
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web
{
	public class WorkOrderIssueGroupComparer : IEqualityComparer<WorkOrderIssue>
	{
		public bool Equals(WorkOrderIssue x, WorkOrderIssue y)
		{
			return x.WorkOrderId == y.WorkOrderId && x.Description == y.Description;
		}

		public int GetHashCode(WorkOrderIssue obj)
		{
			return 0; 
		}
	}
}
