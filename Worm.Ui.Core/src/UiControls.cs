/*
 * Defines the XML-serializable classes that describe user interface definitions: scheduler events
 * and mappings, resource filters, statuses, labels, scripts, editors, text boxes, time pickers and
 * the UiTemplate container. Settings are stored as XML attributes. Values needed only at run time
 * are marked XmlIgnore, so they are computed or set after loading. UiTemplate owns a list of
 * UiContainer objects and works out its errors, reports, scripts and actions by querying that list
 * each time they are read, without caching. Copying a report container renames the copy so that no
 * stored Template already has its name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Worm.Core;

namespace Worm.Ui.Core
{
    [Serializable]
    public class UiSchedulerCustomEvent
    {
        [XmlAttribute]
        public string Label { get; set; }
        /// <summary>
        /// Resolved through UiHelper.ResolveType on every read; only ObjectTypeName is written to
        /// XML, so the type is rebuilt from the name after loading.
        /// </summary>
        [XmlIgnore]
        public Type ObjectType { get { return UiHelper.ResolveType(ObjectTypeName); } }
        [XmlAttribute]
        public string ObjectTypeName { get; set; }
        [XmlAttribute]
        public string Start { get; set; }
        [XmlAttribute]
        public string End { get; set; }
        [XmlAttribute]
        public string Resource { get; set; }
        [XmlAttribute]
        public UiSchedulerEventPlace Place { get; set; }
    }
	
	[Serializable]
	public class UiAppointmentMapping
	{
		[XmlAttribute]
		public string AllDay { get; set; }
		[XmlAttribute]
		public string Start { get; set; }
		[XmlAttribute]
		public string End { get; set; }
		[XmlAttribute]
		public string Label { get; set; }
		[XmlAttribute]
		public string Location { get; set; }
		[XmlAttribute]
		public string ResourceId { get; set; }
		[XmlAttribute]
		public string RecurenceInfo { get; set; }
		[XmlAttribute]
		public string ReminderInfo { get; set; }
		[XmlAttribute]
        public string Status { get; set; }
		[XmlAttribute]
		public string Subject { get; set; }
		[XmlAttribute]
		public string Type { get; set; }
		[XmlAttribute]
		public string Description { get; set; }
	}
	
	[Serializable]
	public class UiResourceMapping
	{
		[XmlAttribute]
		public string Id { get; set; }
		[XmlAttribute]
		public string Caption { get; set; }
		[XmlAttribute]
		public string Color { get; set; }
		[XmlAttribute]
		public string Image { get; set; }
	}

    [Serializable]
    public class UiResourceFilter
    {
        /// <summary>
        /// FilterControl and FilterType are run-time only and are not written to XML; after loading
        /// they keep their defaults until code sets them.
        /// </summary>
        [XmlIgnore]
        public object FilterControl { get; set; }
        [XmlIgnore]
        public UiResourceFilterType FilterType { get; set; }
        [XmlAttribute]
        public string Binding { get; set; }
        [XmlAttribute]
        public string Caption { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
        [XmlAttribute]
        public bool IsActive { get; set; }
    }
	
	[Serializable]
	public class UiAppointmentStatus	
	{
		[XmlAttribute]
		public string Color { get; set; }
		[XmlAttribute]
		public string DisplayName { get; set; }
	}
	
	[Serializable]
	public class UiSchedulerScale
	{
		[XmlAttribute]
		public UiSchedulerScaleType Type { get; set; }
		[XmlAttribute]
		public bool IsEnabled { get; set; }
	}
	
	[Serializable]
	public class UiAppointmentLabel
	{
		[XmlAttribute]
		public string Color { get; set; }
		[XmlAttribute]
		public string DisplayName { get; set; }
	}

	[Serializable]
	public class UiScript:UiControl
	{
		private string _script;
		/// <summary>
		/// The getter wraps the stored text in a new CDATA section so the serializer writes script
		/// markup unescaped. The setter keeps only the node's Value, so the field always holds
		/// plain script text.
		/// </summary>
		[XmlElement]
		public XmlNode Script
		{
			get
			{
				return new XmlDocument().CreateCDataSection(_script);
			}
			set { _script = value.Value; }
		}
		
		private Worm.Scripting.ScriptExecuter _executer;
		[XmlIgnore]
		public Worm.Scripting.ScriptExecuter Executer
		{
			// Built on first read from the script text at that moment and then cached; later
			// assignments to Script do not rebuild the existing executer.
			get
			{
                return _executer ??
					(_executer = new Worm.Scripting.ScriptExecuter(Script.Value));
			}
		}
		
		/// <summary>
		/// Hands this script and the given result to ActionScript.GetAssembly and returns whatever
		/// assembly it produces.
		/// </summary>
		public System.Reflection.Assembly GetAssembly(Result result)
		{
			return Worm.Ui.Core.Events.ActionScript.GetAssembly(this, result);
		}
	}


	
	[Serializable]
	public class UiScriptEditor:UiControl
	{
		[XmlAttribute]
		[Description("Składnia")]
		public string Syntax { get; set; }
		[XmlAttribute]
		[Description("Pokazuj numery linii")]
		[DisplayName("Numery linii")]
        public bool ShowLineNumbers { get; set; }
	}

    [Serializable]
    public class UitControlTemplate : UiControl
    {        
        [XmlAttribute]
        public string File { get; set; }
        [XmlAttribute]
        public string Template { get; set; }
        [XmlAttribute]
        public UitType UitType { get; set; }
    }

    /// <summary>
    /// Container for ui elements.
    /// </summary>
    [Serializable]
    public class UiTemplate:ICloneable
	{
		/// <summary>
		/// Permission starts at int.MinValue, the same value as its DefaultValue, so a template
		/// whose permission was never set writes no Permission attribute.
		/// </summary>
		public UiTemplate()
		{
			ShowInNavbar = true;
			Permission = int.MinValue;
		}
	   	
	   	[XmlAttribute]
	    [Description("Kategoria")]
	   	public string Category { get; set; }
	   	
	   	[XmlAttribute]
        [Description("Biblioteka")]
        public string Assembly { get; set; }
        
        [XmlAttribute]
        [Description("Pokaż w panelu nawigacji")]
        private bool ShowInNavbar { get; set; }
	   	
	    [XmlAttribute]
		[Description("Statyczna właściwość źródła danych")]
	    public string ItemsSource { get; set; }
	    
	    [XmlAttribute]
		[DefaultValue(int.MinValue)]
	    [Description("Identyfikator uprawnienia")]
        public int Permission { get; set; }
	    
	    [XmlAttribute]
		[DefaultValue(false)]
	    [Description("Wewnętrzny?")]
        private bool IsInternal { get; set; }
        
        [XmlAttribute]
        [DefaultValue(false)]
	    [Description("Systemowy?")]
        public bool IsSystem { get; set; }

        [XmlIgnore]
        public string Name { get; set; }

        [XmlIgnore]
	    public bool HasErrors
        {
	        // True when any container has the Error container type; ErrorMessage relies on this
	        // check.
	        get { return GetErrorContainer() != null; }
	    }

        [XmlIgnore]
        public bool HasObjectReports
	    {
	        get 
            { 
                // Only the first report container is examined; DbObjectReport items in later
                // report containers are not counted here.
                var contianer = Containers.FirstOrDefault(c => c.IsReport);
	            if (contianer != null)
	            {
	                return contianer.Items.Any(it => it.Type == UiElementType.DbObjectReport);
	            }

	            return false;
	        }
	    }
	    
        [XmlIgnore]
	    public bool HasReports
	    {
	    	get
	    	{
				return Containers.Any(c => c.IsReport);
	    	}
	    }


        [XmlIgnore]
	    public string ErrorMessage
	    {
	        get 
            {
	            // Gives an empty string when there is no error container, otherwise the text of
	            // the first error container.
	            return HasErrors 
		            ? GetErrorContainer().Text
	                : "";
	        }
	    }

        [XmlIgnore]
        public IEnumerable<UiElement> ContainersItems
	    {
	    	get
	    	{
	    		// Flattens only the direct items of each container, in container order; items
	    		// nested inside panels are not included.
	    		return Containers.SelectMany(c => c.Items);
	    	}
	    }

        public readonly List<UiContainer> Containers = new List<UiContainer>();

        [XmlIgnore]
        public IEnumerable<UiScript> AllScripts
	    {
	        get
	        {
	           // First yields scripts placed directly in containers, then scripts found one level
	           // down inside panels; deeper nesting is not searched.
	           foreach (var uiScript in ContainersItems.OfType<UiScript>()) yield return uiScript;
	           foreach (var uiScript in Scripts) yield return uiScript;
	        }
	    }

        [XmlIgnore]
        public IEnumerable<UiScript> Scripts
        {
            get
            {
                // Takes scripts only from panels that are direct container items; scripts placed
                // directly in a container are not returned here.
                return ContainersItems.Where(i => i is UiPanel).Cast<UiPanel>()
                    .SelectMany(c => c.Items).Where(i => i is UiScript).Cast<UiScript>();
            }
        }

        [XmlIgnore]
        public IEnumerable<UiAction> Actions
	    {
			get
			{
				return GetActions();
			}
	    }

        [XmlIgnore]
        public IEnumerable<UiAction> ScriptActions
	    {
			get
			{
				// Rebuilt on every enumeration, because Actions returns a deferred query over the
				// current containers.
				return Actions.Where(a => a.ActionType == UiActionType.Script);
			}
	    }

		internal Type ObjectType { get; set; }

		public IEnumerable<UiElement> GetObjectReports()
	    {
	        // Returns null rather than an empty sequence when there is no report container, so
	        // callers must check for null before enumerating.
	        var container = Containers.FirstOrDefault(c => c.IsReport);
	        return container == null ? null : container.Items.Where(r => r.Type == UiElementType.DbObjectReport);
	    }
		
		internal UiContainer GetErrorContainer()
		{
			return Containers.FirstOrDefault(c => c.ContainerType == UiContainerType.Error);
		}

        /// <summary>
        /// Gets generic container
        /// </summary>
	    public UiContainer GetContainer(string name)
	    {
	        // Returns the first container with a matching name, or null. Each successful lookup
	        // sets the container's UiTemplate back-reference to this template.
	        UiContainer container = Containers.FirstOrDefault(con => con.Name == name);
	        if (container != null)
	        {
	            container.UiTemplate = this;
	        }
	        return container;
	    }

		public static UiTemplate CreateNewReportViewTemplate(string newViewName, string category)
		{			
			// The name is passed through UiHelper.CleanViewName first; the new template has no
			// containers and keeps the constructor defaults.
			var viewName = UiHelper.CleanViewName(newViewName);

			return new UiTemplate
				   		{
					   		Category = category,
					   		Name = viewName
				   		};
		}
		
		public object Clone()
		{
			// Shallow copy: the clone and the original share the same Containers list and the same
			// container objects, so changing containers through one changes the other.
			return MemberwiseClone();
		}
        public static UiContainer CopyReportContainer(UiContainer sourceContainer)
        {
            // The container is copied first, and only the copy's ObjectName is changed, so the
            // source container keeps its name.
            var newContainer = sourceContainer.CopyContainer();
            newContainer.ObjectName = GetTemplateCopyName(newContainer.ObjectName);
            return newContainer;
        }
        private static string GetTemplateCopyName(string sourceName)
        {
            // Tries "Kopia(1)_X", then "Kopia(2)_X" and so on, querying stored Template objects on
            // each try. For example, with source "Sales" and "Kopia(1)_Sales" already stored, the
            // result is "Kopia(2)_Sales".
            bool hasName;
            int i = 1;
            string name;
            do
            {
                name = string.Format("Kopia({0})_{1}", i, sourceName);
                // Each pass gets its own copy of the candidate, so the lambda passed to Get is
                // bound to this pass's name rather than to the shared loop variable.
                string name1 = name;
                hasName = DbObject<Template>.Get(t => t.Name == name1) != null;
                i++;
            } while (hasName);
            return name;
        }

		private IEnumerable< UiAction > GetActions()
		{
			// Collects the actions of every container in list order, deferred until enumerated.
			return Containers.SelectMany(c => c.GetActions());
		}
	}

    [Serializable]
    public class UiTextBox : UiLabeledControl, INullabeInput
    {
        public UiTextBox()
        {
        }

        /// <summary>
        /// Places the box at the given grid row and column and names it through
        /// StringExtension.GetUniqueName with the "TB_" prefix.
        /// </summary>
        public UiTextBox(string binding, string text, int row, int column)
        {
            Binding = binding;
            Text = text;
            Row = row;
            Column = column;
            Name = StringExtension.GetUniqueName("TB_");
        }

        [XmlAttribute]
        [DefaultValue(UiHorizontalAlignment.Stretch)]
        [Description("Poziome wyrównanie teksu")]
        public UiHorizontalAlignment HorizontalTextAlignment { get; set; }

        [XmlAttribute]
        [DefaultValue(UiVerticalAlignment.Stretch)]
        [Description("Pionowe wyrównanie teksu")]
        public UiVerticalAlignment VerticalTextAlignment { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Tylko do odczytu")]
        public bool IsReadOnly { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Czy wielowierszowe")]
        public bool IsMultiline { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        [Description("Maska wartości")]
        public string Mask { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Edytowalne, gdy nowy obiekt")]
        public bool IsEditableWhenNew { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Wyłącz sprawdzanie poprawności danych")]
        public bool DisableValidate { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Wyłącz aktulizacje po naciśnięciu klawisza")]
        public bool DisableOnKeyPressUpdate { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Dozwól pustą wartość")]
        public bool AllowNullInput { get; set; }
    }

    [Serializable]
    public class UiTimePicker : UiLabeledControl
    {
        public UiTimePicker()
        {
            // Starts at "15", the same as its DefaultValue, so a picker whose interval is
            // unchanged writes no Interval attribute; the value is minutes held as a string.
            Interval = "15";
        }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsReadonly { get; set; }

        [XmlAttribute]
        [DefaultValue("15")]
        [Description("Interwał(w minutach)")]
        public string Interval { get; set; }

        [XmlAttribute]
        [Description("Godzina rozpoczęcia")]
        public string StartTime { get; set; }

        [XmlAttribute]
        [Description("Godzina zakończenia")]
        public string EndTime { get; set; }

        [XmlAttribute]
        public string ControlName { get; set; }

        [XmlAttribute]
        public string ReferencedObjectName { get; set; }
    }

    [Serializable]
    public class UiViewControl : UiControl
    {
        public string FullViewName
        {
            get;
            set;
        }
    }
}
