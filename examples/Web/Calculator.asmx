<%@ WebService Language="C#" Class="CybeTia.Example.Calculator" %>
