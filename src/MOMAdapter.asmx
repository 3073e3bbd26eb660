<%@ WebService Class="SelsaRo.AIF.MOM.Adapter.MOMQueryService" %>
