CREATE INDEX `ndxParentID` ON `Items` (`ParentID`)
;
CREATE INDEX `ndxItemId` ON `SharedFields` (`ItemId`)
;
CREATE INDEX `ndxItemId` ON `UnversionedFields` (`ItemId`)
;
CREATE INDEX `ndxItemId` ON `VersionedFields` (`ItemId`)
;
CREATE INDEX `ndxSourceItemID` ON `Links` (`SourceItemID`)
;
CREATE INDEX `ndxTargetItemID` ON `Links` (`TargetItemID`)
;
CREATE INDEX `ndxBlobId` ON `Blobs` (`BlobId`)
;
