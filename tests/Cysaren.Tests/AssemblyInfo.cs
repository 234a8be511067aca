// The web app and the setup keep their folders, caches and database in static state: run the tests one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
