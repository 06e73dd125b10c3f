/*
 * Base for launcher managers, with three initialization phases (pre, main, post) whose work
 * subclasses supply by overriding the Core methods. Each phase completes its own
 * TaskCompletionSource once the core method finishes. Other managers can await the matching
 * CompletionAsync task to order their work, as LocalizationManager does with the settings manager.
 */
using System.Threading.Tasks;

namespace Daldevel.Launcher.Managers
{
	public abstract class Manager
	{
		// Fields
		private readonly TaskCompletionSource<object> initializeTaskCompletionSource = new TaskCompletionSource<object>();
		private readonly TaskCompletionSource<object> postInitializeTaskCompletionSource = new TaskCompletionSource<object>();
		private readonly TaskCompletionSource<object> preInitializeTaskCompletionSource = new TaskCompletionSource<object>();

		// Methods
		public async Task InitializeAsync()
		{
			await InitializeCoreAsync();
			// SetResult throws when called a second time, so each phase can run only once per
			// instance. If the core method throws, this line is skipped and the completion task
			// never finishes.
			this.initializeTaskCompletionSource.SetResult(null);
		}

		public Task InitializeCompletionAsync()
		{
			return this.initializeTaskCompletionSource.Task;
		}

		public async Task PostInitializeAsync()
		{
			await PostInitializeCoreAsync();
			this.postInitializeTaskCompletionSource.SetResult(null);
		}

		public Task PostInitializeCompletionAsync()
		{
			return this.postInitializeTaskCompletionSource.Task;
		}

		public async Task PreInitializeAsync()
		{
			await PreInitializeCoreAsync();
			this.preInitializeTaskCompletionSource.SetResult(null);
		}

		public Task PreInitializeCompletionAsync()
		{
			return this.preInitializeTaskCompletionSource.Task;
		}

		protected virtual async Task PreInitializeCoreAsync()
		{
		}

		protected virtual async Task InitializeCoreAsync()
		{
		}

		protected virtual async Task PostInitializeCoreAsync()
		{
		}
	}
}
