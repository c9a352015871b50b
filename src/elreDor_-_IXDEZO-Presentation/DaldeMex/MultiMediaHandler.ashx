<%@ WebHandler Language="C#" Class="DaldeMex.MultiMediaHandler" %>
