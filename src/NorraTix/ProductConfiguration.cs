/*
 * Reads an XML file of /components/component elements into a list of ProductInfo entries. Each
 * entry holds control names, an assembly name, a relative assembly path and a toolbox tab name. A
 * missing required attribute, or any exception, is logged to the target directory and makes
 * FromFile return null, so callers get either a complete configuration or none.
 */
using System;
using System.Collections;
using System.Xml;


namespace NorraTix
{
	/// <summary>
	/// Summary description for ProductConfiguration.
	/// </summary>
	internal class ProductConfiguration
	{
		public string TargetDir;
		public ArrayList Products = new ArrayList();

		/// <summary>
		/// Loads the product configuration from a config file
		/// </summary>
		/// <param name="targetDir"> the directory where the files are installed </param>
		/// <param name="fileName"> the full path name of the config file </param>
		/// <returns></returns>
		public static ProductConfiguration FromFile(string targetDir, string fileName)
		{
			try
			{
				ProductConfiguration config = new ProductConfiguration();
				config.TargetDir = targetDir;

				XmlDocument doc = new XmlDocument();
				doc.Load(fileName);

				XmlNodeList nodes = doc.SelectNodes("/components/component");
				for (int i = 0 ; i < nodes.Count ; i++)
				{
					XmlNode node = nodes[i];
					ProductInfo product = new ProductInfo();
					// A missing controls attribute makes the indexer return null, and the
					// NullReferenceException is caught below, logged and turned into a null
					// result.
					string controls = node.Attributes["controls"].Value;
					// Names may be separated by commas, semicolons or spaces; adjacent separators
					// such as ", " leave an empty entry in the array.
					product.Controls = controls.Split(new char[] { ',', ';', ' ' });

					XmlAttribute attribute = node.Attributes["assembly"];
					if (attribute != null)
						product.Assembly = attribute.Value;
					else
					{
						ToolBoxInstaller.Log("CONFIGURATION", "'assembly' attribute is not specified in the config file.", targetDir);
						return null;
					}

					attribute = node.Attributes["assemblypath"];
					if (attribute != null)
						product.AssemblyPath = attribute.Value;
					else
					{
						ToolBoxInstaller.Log("CONFIGURATION", "'assemblypath' attribute is not specified in the config file.", targetDir);
						return null;
					}

					attribute = node.Attributes["tabname"];
					if (attribute != null)
						product.TabName = attribute.Value;
					else
					{
						ToolBoxInstaller.Log("CONFIGURATION", "'tabname' attribute is not specified in the config file.", targetDir);
						return null;
					}
					
					config.Products.Add(product);
				}

				return config;
			}
			catch (Exception error)
			{
				ToolBoxInstaller.Log("CONFIGURATION", error, targetDir);
				return null;
			}
		}

	}
}
