// Stand-in for the district web service that the app reaches through APIClient (the real one is
// not reachable here). It serves what the data file data.json holds; start it with
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// and point the app at it with DISTRICT_SITE_ROOT=http://127.0.0.1:5080/api/
using StandIn.Server;

new DistrictService(null).Build(args).Run();
