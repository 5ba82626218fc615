-- Indexes the security tables once their rows are loaded.
CREATE INDEX "IX_aspnet_Users_Name" ON "aspnet_Users" ("ApplicationId", "LoweredUserName")
;
CREATE INDEX "IX_aspnet_Roles_Name" ON "aspnet_Roles" ("ApplicationId", "LoweredRoleName")
;
CREATE INDEX "IX_RolesInRoles_Member" ON "RolesInRoles" ("MemberRoleName")
;
