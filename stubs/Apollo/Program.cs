// Stand-in for the licence and registration server that ApolloHelper calls (set
// APOLLO_API_ENDPOINT to this program's address). Like any licence server's stand-in it refuses
// every call with a non-success status, so registration, user update, licence resend and the
// upgrade lookup end in their own failure branches.
var app = WebApplication.Create(args);
app.Run(context =>
{
    context.Response.StatusCode = StatusCodes.Status403Forbidden;
    return context.Response.WriteAsync("Refused: this stand-in grants no licence.");
});
app.Run();
