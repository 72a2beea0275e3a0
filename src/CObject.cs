/*
 * Abstract base for group and subgroup nodes that holds their shared fields. The IsChecked and
 * IsCheckedInReport setters route into the abstract SetIsChecked methods with cascading on. The
 * parameter-list properties call abstract builders, so each read of ParamsList, ReportParamsList,
 * AllParams or Visible runs the subclass's logic anew. Changes are reported through
 * PropertyChanged.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;

namespace DradaRel
{
	public abstract class CObject : INotifyPropertyChanged
    {
        protected string caption;
        protected ushort address;
        protected ushort objnum;
        /// <summary>
        /// Both checks start unchecked. Null is the mixed state that a group takes when its
        /// subgroups differ.
        /// </summary>
        protected bool? isChecked = false;
        protected bool? isCheckedInReport = false;
        /// <summary>
        /// CSubGroup calls this parent whenever its check changes, so it must be set before that.
        /// </summary>
        protected CObject parent;
        protected bool editable = false;
        protected bool plc = false;

        protected abstract ObservableCollection<CXParam> getParamsList();
        protected abstract ObservableCollection<CXParam> getReportParamsList();
        protected abstract List<CXParam> getAllParams();

        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }

        public ushort Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }

        public ushort ObjNum
        {
            get
            {
                return objnum;
            }

            set
            {
                objnum = value;
            }
        }

        public bool? IsChecked
        {
            get { return isChecked; }
            // Assigning the property always cascades to children; internal updates call
            // SetIsChecked with false instead.
            set { SetIsChecked(value, true); }
        }

        public bool? IsCheckedInReport
        {
            get { return this.isCheckedInReport; }
            set { SetIsCheckedInReport(value, true); }
        }

        public CObject Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        public bool Editable { get => editable; set => editable = value; }

        public ObservableCollection<CXParam> ParamsList
        {
            get
            {
                return getParamsList();
            }
        }

        public ObservableCollection<CXParam> ReportParamsList
        {
            get
            {
                return getReportParamsList();
            }
        }

        public List<CXParam> AllParams
        {
            get
            {
                return getAllParams();
            }
        }

        /// <summary>
        /// Rebuilds the list on every read. For a group, this is true only when some checked
        /// subgroup has parameters.
        /// </summary>
        public bool Visible
        {
            get
            {
                ObservableCollection<CXParam> l = getParamsList();
                if (l.Count == 0)
                    return false;
                return true;
            }
        }

        public abstract void SetIsChecked(bool? value, bool checkChildren);

        public abstract void SetIsCheckedInReport(bool? value, bool checkChildren);


        protected void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
