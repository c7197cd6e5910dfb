// Stands in for Windows' WMI, which this machine lacks: the instance of class C in namespace N
// is the file N/C below the folder named by WMI_ROOT, one Property=Value a line.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
	/// <summary>
	/// Finds the instance of the class that a query selects from.
	/// </summary>
	public class ManagementObjectSearcher
	{
		string path;

		/// <summary>
		/// Throws where there is no WMI_ROOT.
		/// </summary>
		/// <param name="scope">WMI Namespace to look in, such as root\cimv2.</param>
		/// <param name="queryString">Query whose word after 'from' names the class.</param>
		public ManagementObjectSearcher(string scope, string queryString)
		{
			string[] words = queryString.Split(' ');
			path = Path.Combine(Environment.GetEnvironmentVariable("WMI_ROOT"), scope.Replace('\\', '/'), words[Array.IndexOf(words, "from") + 1]);
		}

		/// <summary>
		/// Reads the class's instance; throws where there is no such file.
		/// </summary>
		public IEnumerable<ManagementBaseObject> Get()
		{
			// Always yields exactly one instance, unlike WMI, which yields every matching
			// instance, possibly none.
			yield return new ManagementBaseObject(File.ReadAllLines(path));
		}
	}

	/// <summary>
	/// A class's instance: its properties by name.
	/// </summary>
	public class ManagementBaseObject
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();

		internal ManagementBaseObject(string[] lines)
		{
			foreach (string line in lines)
			{
				int i = line.IndexOf('=');
				if (i > 0)
					properties[line.Substring(0, i)] = line.Substring(i + 1);
			}
		}

		/// <summary>
		/// A property's value; throws where there is no such property.
		/// </summary>
		public object this[string propertyName]
		{
			get { return properties[propertyName]; }
		}
	}
}
