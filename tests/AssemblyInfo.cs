using Xunit;

// Windows Forms under Mono is not safe to use from several threads at once, and the plug-ins build their forms.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
