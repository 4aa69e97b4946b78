using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// The values that modules log, one <see cref="Experiment"/> (a row) after another.
	/// </summary>
	public class ExperimentLog
	{
		private List<Experiment> experiments = new List<Experiment>();

		/// <summary>Raised when the log changes, on the thread that changed it.</summary>
		public event EventHandler Changed;

		public List<Experiment> Experiments
		{
			get { return experiments; }
		}

		/// <summary>Starts a new experiment; the values logged next go into it.</summary>
		public void NewExperiment()
		{
			lock (experiments)
			{
				// No new experiment is started while none exists or the last one is still empty.
				// Write creates the first one, so the log never collects empty rows.
				if (experiments.Count == 0 || experiments[experiments.Count - 1].Items.Count == 0)
					return;
				experiments.Add(new Experiment());
			}
			OnChanged();
		}

		/// <summary>Empties the log.</summary>
		public void Clear()
		{
			lock (experiments)
				experiments.Clear();
			OnChanged();
		}

		/// <summary>Logs a value under the category (the module) and identifier in the current experiment.</summary>
		internal void Write(string category, string identifier, object value)
		{
			lock (experiments)
			{
				// The first write into an empty log opens the first experiment.
				if (experiments.Count == 0)
					experiments.Add(new Experiment());
				Experiment current = experiments[experiments.Count - 1];
				IDictionary<string, ExperimentItem> items;
				if (!current.Items.TryGetValue(category, out items))
				{
					items = new Dictionary<string, ExperimentItem>();
					current.Items[category] = items;
				}
				// Within one experiment, writing the same category and identifier again replaces
				// the earlier value.
				items[identifier] = new ExperimentItem(identifier, value);
			}
			// Changed is raised after the lock is released.
			OnChanged();
		}

		private void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		/// <summary>Writes the log into an XML file.</summary>
		public void ExportXML(string file)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("ExperimentLog");
			doc.AppendChild(root);
			lock (experiments)
				foreach (Experiment experiment in experiments)
				{
					XmlElement e = doc.CreateElement("Experiment");
					foreach (KeyValuePair<string, IDictionary<string, ExperimentItem>> category in experiment.Items)
						foreach (ExperimentItem item in category.Value.Values)
						{
							XmlElement i = doc.CreateElement("Item");
							i.SetAttribute("category", category.Key);
							i.SetAttribute("identifier", item.Identifier);
							// A null value is written with no type and no text. On import it comes
							// back as an empty string.
							if (item.Item != null)
							{
								i.SetAttribute("type", item.Item.GetType().FullName);
								// The invariant culture matches the culture ImportXML parses with.
								i.InnerText = Convert.ToString(item.Item, CultureInfo.InvariantCulture);
							}
							e.AppendChild(i);
						}
					root.AppendChild(e);
				}
			doc.Save(file);
		}

		/// <summary>Adds the experiments of a file written by <see cref="ExportXML"/>.</summary>
		public void ImportXML(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			lock (experiments)
			{
				// A trailing empty experiment is dropped so that the imported rows follow the last
				// filled one.
				if (experiments.Count > 0 && experiments[experiments.Count - 1].Items.Count == 0)
					experiments.RemoveAt(experiments.Count - 1);
				foreach (XmlElement e in doc.DocumentElement.SelectNodes("Experiment"))
				{
					Experiment experiment = new Experiment();
					foreach (XmlElement i in e.SelectNodes("Item"))
					{
						object value = i.InnerText;
						// Type.GetType with a full name that is not assembly-qualified finds only
						// types of the calling library and mscorlib. Values of other types stay
						// strings.
						Type type = i.HasAttribute("type") ? Type.GetType(i.GetAttribute("type")) : null;
						if (type != null && typeof(IConvertible).IsAssignableFrom(type))
							value = type.IsEnum ? value : Convert.ChangeType(i.InnerText, type, CultureInfo.InvariantCulture);
						if (!experiment.Items.ContainsKey(i.GetAttribute("category")))
							experiment.Items[i.GetAttribute("category")] = new Dictionary<string, ExperimentItem>();
						experiment.Items[i.GetAttribute("category")][i.GetAttribute("identifier")] = new ExperimentItem(i.GetAttribute("identifier"), value);
					}
					experiments.Add(experiment);
				}
			}
			OnChanged();
		}
	}

	/// <summary>One row of the log: the values logged by category (module) and identifier.</summary>
	public class Experiment
	{
		private Dictionary<string, IDictionary<string, ExperimentItem>> items = new Dictionary<string, IDictionary<string, ExperimentItem>>();

		public Dictionary<string, IDictionary<string, ExperimentItem>> Items
		{
			get { return items; }
		}
	}

	/// <summary>One logged value.</summary>
	public class ExperimentItem
	{
		private string identifier;
		private object item;

		public ExperimentItem(string identifier, object item)
		{
			this.identifier = identifier;
			this.item = item;
		}

		public string Identifier
		{
			get { return identifier; }
		}

		/// <summary>The value.</summary>
		public object Item
		{
			get { return item; }
		}
	}
}
