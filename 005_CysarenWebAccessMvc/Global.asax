<%@ Application Inherits="Cysaren.WebAccessMvc.MvcApplication" Language="C#" %>
