<%@ WebService Language="C#" CodeBehind="WebService.asmx.cs" Class="StaffAppWebService.MyService" %>
