/*
 * Start and Stop pair a host calls to run a component.
 */
namespace DVBLink.Common
  {
	public interface IEntryPoint
		{
		void Start();
		void Stop();
		}
  }
