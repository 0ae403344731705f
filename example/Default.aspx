<%@ Page Language="C#" %>
<%@ Import Namespace="WebCacheHelper" %>
<script runat="server">
	// Refreshed by its factory once a second, for all requests of the application.
	static Cache<string> Clock = new Cache<string>(TimeSpan.FromSeconds(1), () => DateTime.Now.ToString("HH:mm:ss"));
</script>
<%
	var hits = new Cache<int>("hits");
	hits.Value = hits.Value + 1;
	var visitor = new Session<string>("visitor");
	visitor.Value = "visitor " + hits.Value;
%>
Requests so far: <%= hits.Value %>
Interval value: <%= Clock.Value %>
Mapped path: <%= FileCache.MapPath("~/file.txt") %>
File text: <%= FileCache.ReadAllTextRelative("~/file.txt") %>
Session value: <%= visitor.Value %>
