<%@ WebService Class="FeedbackServer.FeedbackExplorer" %>
