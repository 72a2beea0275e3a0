/*
 * Leaf node of the tree that holds parameters directly. Its check setters store the new state and
 * forward it to the parent group without cascading, and the same list serves both the normal view
 * and the report view.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Controls;
using System;

namespace DradaRel
{
	public class CSubGroup : CObject
	{
        ObservableCollection<CXParam> paramsList = new ObservableCollection<CXParam>();

		public CSubGroup()
		{
        }

        /// <summary>
        /// Unlike CGroup, this does not read the plc attribute. Missing attributes or out-of-range
        /// numbers throw.
        /// </summary>
        public CSubGroup(XElement element)
        {
            caption = element.Attribute("caption").Value;
            address = Convert.ToUInt16(element.Attribute("address").Value);
            objnum = Convert.ToUInt16(element.Attribute("objnum").Value);
            editable = Convert.ToBoolean(element.Attribute("editable").Value);
        }

        public override void SetIsChecked(bool? value, bool checkChildren)
        {
            if (isChecked == value)
                return;

            isChecked = value;
            // The group takes this value and then recomputes from all of its subgroups, so it may
            // end up null. This subgroup's notice fires after the group's notice.
            parent.SetIsChecked(value, false);
            OnPropertyChanged("IsChecked");
        }

        public override void SetIsCheckedInReport(bool? value, bool checkChildren)
        {
            if (isCheckedInReport == value)
                return;

            isCheckedInReport = value;
            parent.SetIsCheckedInReport(value, false);
            OnPropertyChanged("IsCheckedInReport");
        }

        protected override ObservableCollection<CXParam> getParamsList()
        {
            return paramsList;
        }

        protected override ObservableCollection<CXParam> getReportParamsList()
        {
            return paramsList;
        }
        /// <summary>
        /// Returns a copy, so callers cannot change paramsList through it.
        /// </summary>
        protected override List<CXParam> getAllParams()
        {
            List<CXParam> list = new List<CXParam>();

            foreach (CXParam p in paramsList)
            {
                list.Add(p);
            }

            return list;
        }
    }
}
