/*
 * Models a group node in a checkable tree of subgroups and parameters, with two independent
 * tri-state checks: one for selection and one for reports. Setting the group's state pushes it
 * down to each subgroup, and each subgroup reports its change back through SetIsChecked with
 * checkChildren false. The group then recomputes its state from its subgroups, and it becomes null
 * when they disagree.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Windows.Controls;
using System;

namespace DradaRel
{
	public class CGroup : CObject
     {

         ObservableCollection<CSubGroup> allSubGroups = new ObservableCollection<CSubGroup>();

         public CGroup()
         {
             caption = CGlobal.GetResourceValue("l_userGroup");
             address = 0;
             objnum = 0;
             editable = true;
             plc = !CGlobal.IsIVKEldaza;
         }

         /// <summary>
         /// Reads the group from an XML element. Each of the five attributes must be present, and
         /// address and objnum must parse within 0 to 65535, or construction throws. Subgroups are
         /// not read here.
         /// </summary>
         public CGroup(XElement element)
         {
             caption = element.Attribute("caption").Value;
             address = Convert.ToUInt16(element.Attribute("address").Value);
             objnum = Convert.ToUInt16(element.Attribute("objnum").Value);
             editable = Convert.ToBoolean(element.Attribute("editable").Value);
             plc = Convert.ToBoolean(element.Attribute("plc").Value);
         }

         public ObservableCollection<CSubGroup> SubGroups
         {
             get
             {
                 return this.allSubGroups;
             }
             set
             {
             }
         }

         /// <summary>
         /// The early return on an unchanged value ends the recursion. VerifyChecked calls back
         /// into this method, and so does each subgroup's setter, and both calls stop here once the
         /// state settles.
         /// </summary>
         public override void SetIsChecked(bool? value, bool checkChildren)
         {
             if (isChecked == value)
                 return;

             isChecked = value;
             OnPropertyChanged("IsChecked");

             if (checkChildren == true)
             {
                 foreach (CSubGroup c in allSubGroups)
                 {
                     c.IsChecked = value;
                 }
             }

             VerifyChecked();
         }

         public override void SetIsCheckedInReport(bool? value, bool checkChildren)
         {
             if (isCheckedInReport == value)
                 return;

             isCheckedInReport = value;
             OnPropertyChanged("IsCheckedInReport");

             if (checkChildren == true)
             {
                 foreach (CSubGroup c in allSubGroups)
                 {
                     c.IsCheckedInReport = value;
                 }
             }

             VerifyCheckedInReport();
         }

         /// <summary>
         /// Folds the subgroups' states into one value. If all of them match, the result is the
         /// first one's state; otherwise it is null. Example: true, true gives true; true, false
         /// gives null and stops looking; an empty list gives null, so checking an empty group
         /// leaves it null.
         /// </summary>
         private void VerifyChecked()
         {
             bool? res = null;

             for (int i = 0; i < allSubGroups.Count; i++)
             {
                 bool? currentState = allSubGroups[i].IsChecked;
                 if (i == 0)
                 {
                     res = currentState;
                 }
                 else if (res != currentState)
                 {
                     res = null;
                     break;
                 }
             }

             // The result is applied without cascading so the subgroups keep their own states. If
             // it differs, this check runs once more, yields the same value and returns early.
             SetIsChecked(res, false);
         }

         private void VerifyCheckedInReport()
         {
             bool? res = null;

             for (int i = 0; i < allSubGroups.Count; i++)
             {
                 bool? currentState = allSubGroups[i].IsCheckedInReport;
                 if (i == 0)
                 {
                     res = currentState;
                 }
                 else if (res != currentState)
                 {
                     res = null;
                     break;
                 }
             }

             SetIsCheckedInReport(res, false);
         }

         /// <summary>
         /// Builds a new collection on each call. Only subgroups whose IsChecked is exactly true
         /// contribute, so a mixed null state is skipped.
         /// </summary>
         protected override ObservableCollection<CXParam> getParamsList()
         {
             ObservableCollection<CXParam> list = new ObservableCollection<CXParam>();

             foreach (CSubGroup sg in allSubGroups)
             {
                 if (sg.IsChecked != true)
                     continue;

                 foreach (CXParam p in sg.ParamsList)
                 {
                     list.Add(p);
                 }
             }

             return list;
         }

         protected override ObservableCollection<CXParam> getReportParamsList()
         {
             ObservableCollection<CXParam> list = new ObservableCollection<CXParam>();

             foreach (CSubGroup sg in allSubGroups)
             {
                 if (sg.IsCheckedInReport != true)
                     continue;

                 foreach (CXParam p in sg.ReportParamsList)
                 {
                     list.Add(p);
                 }
             }

             return list;
         }

         /// <summary>
         /// Collects parameters from every subgroup in order, whatever either check says.
         /// </summary>
         protected override List<CXParam> getAllParams()
         {
             List<CXParam> list = new List<CXParam>();

             foreach (CSubGroup sg in allSubGroups)
             {
                 foreach (CXParam p in sg.AllParams)
                 {
                     list.Add(p);
                 }
             }

             return list;
         }
     }
}
