#pragma warning disable 1591

namespace Zalrevel.Moyo.Droid {
	
	
	/// <summary>
	/// Aapt generated resource holder. Contains constants for all android resources in this project.
	/// </summary>
	public partial class Resource {
		public partial class Styleable {
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
