-- The database the code runs on (Microsoft SQL Server): tables, then views, then the stored procedures.
-- Plain T-SQL; batches are separated by GO lines.

create table AreaInf (
    CustomerCode nvarchar(200) null,
    Area nvarchar(200) null,
    IsEnable nvarchar(200) null,
    Note nvarchar(max) null
)
GO

create table ChannelCategory (
    CustomerCode nvarchar(200) null,
    ChannelID nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null
)
GO

create table ClientAccountCarryTicket (
    ID int identity(1,1) primary key,
    AddDate datetime null,
    SysTicketCode nvarchar(200) null,
    TicTicketCode nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    AccountNo nvarchar(200) null,
    TicketType nvarchar(200) null,
    TicState nvarchar(200) null,
    ResponsiblePersonName nvarchar(200) null,
    Note nvarchar(max) null,
    AddName nvarchar(200) null,
    AddTime datetime null,
    TotalQty decimal(18,2) null,
    TotalSaleAmount decimal(18,2) null,
    TotalDiscountAmount decimal(18,2) null,
    TotalMoney decimal(18,2) null,
    TotalServiceCharge decimal(18,2) null,
    TotalTrueServiceCharge decimal(18,2) null,
    Auditor1 nvarchar(200) null,
    Auditor1Time datetime null,
    Auditor1Result nvarchar(200) null,
    Auditor1Note nvarchar(max) null,
    ModName nvarchar(200) null,
    ModTime datetime null
)
GO

create table ClientAccountCarryTicketDetail (
    ID int identity(1,1) primary key,
    StockDetailID int null,
    SysTicketCode nvarchar(200) null,
    TicTicketCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    DictContent nvarchar(200) null,
    LotNumber nvarchar(200) null,
    SalePrice decimal(18,2) null,
    DiscountPrice decimal(18,2) null,
    Quantity decimal(18,2) null,
    SaleAmount decimal(18,2) null,
    DiscountAmount decimal(18,2) null
)
GO

create table ClientAccountInfo (
    ID int identity(1,1) primary key,
    AccountNo nvarchar(200) null,
    XcxOpenid nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    Password nvarchar(200) null,
    AccountName nvarchar(200) null,
    ClientNo nvarchar(200) null,
    MajorSub nvarchar(200) null,
    IsLocked nvarchar(200) null,
    Note nvarchar(max) null,
    AddPerson nvarchar(200) null,
    AddTime datetime null,
    ModPerson nvarchar(200) null,
    ModTime datetime null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    Address nvarchar(200) null,
    UnionID nvarchar(200) null,
    Openid nvarchar(200) null,
    WxInfo nvarchar(max) null,
    WxInfoLastUpdate datetime null
)
GO

create table ClientAccountStockTicket (
    ID int identity(1,1) primary key,
    AddDate datetime null,
    SysTicketCode nvarchar(200) null,
    TicTicketCode nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    AccountNo nvarchar(200) null,
    TicketType nvarchar(200) null,
    TotalQty decimal(18,2) null,
    TotalSaleAmount decimal(18,2) null,
    TicState nvarchar(200) null,
    ResponsiblePersonName nvarchar(200) null,
    Note nvarchar(max) null,
    AddName nvarchar(200) null,
    AddTime datetime null,
    ClientArea nvarchar(200) null,
    TotalServiceCharge decimal(18,2) null,
    TotalTrueServiceCharge decimal(18,2) null,
    TotalDiscountAmount decimal(18,2) null,
    TotalMoney decimal(18,2) null,
    Auditor1 nvarchar(200) null,
    Auditor1Time datetime null,
    Auditor1Result nvarchar(200) null,
    Auditor1Note nvarchar(max) null,
    ModName nvarchar(200) null,
    ModTime datetime null
)
GO

create table ClientAccountStockTicketDetail (
    ID int identity(1,1) primary key,
    SysTicketCode nvarchar(200) null,
    TicTicketCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    DictContent nvarchar(200) null,
    Quantity decimal(18,2) null,
    SalePrice decimal(18,2) null,
    DiscountPrice decimal(18,2) null,
    SaleAmount decimal(18,2) null,
    DiscountAmount decimal(18,2) null,
    LotNumber nvarchar(200) null
)
GO

create table ClientApplayCheckTable (
    ID int identity(1,1) primary key,
    CheckUser nvarchar(200) null,
    CheckTime datetime null,
    CheckNote nvarchar(max) null,
    AccountState nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    ClientAddress nvarchar(200) null,
    ClientTel nvarchar(200) null,
    ClientTelPerson nvarchar(200) null,
    ApplayTime datetime null,
    ApplayOpenid nvarchar(200) null,
    CheckState nvarchar(200) null,
    RecommenderID nvarchar(200) null,
    ApplayUnionID nvarchar(200) null,
    RecommenderType int null
)
GO

create table ClientCapitalDetail (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    InoutType nvarchar(200) null,
    Accounttype nvarchar(200) null,
    Money decimal(18,2) null,
    Recdate datetime null,
    Financialperson nvarchar(200) null,
    PayTickeCode nvarchar(200) null,
    Isenable nvarchar(200) null,
    Note nvarchar(max) null
)
GO

create table ClientCommonGoods (
    AccountNo nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    AddType nvarchar(200) null,
    StoreNo nvarchar(200) null,
    AddTime datetime null
)
GO

create table ClientFqTable (
    CustomerCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    UserID nvarchar(200) null,
    UserName nvarchar(200) null,
    ApplyTime datetime null,
    ApplyNote nvarchar(max) null,
    State nvarchar(200) null,
    HandUserID nvarchar(200) null,
    HandUserName nvarchar(200) null,
    HandTime datetime null,
    HandNote nvarchar(max) null
)
GO

create table ClientInfo (
    ID int identity(1,1) primary key,
    ClientNo nvarchar(200) null,
    TelNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    Address nvarchar(200) null,
    TelPerson nvarchar(200) null,
    LongitudeAndLatitude nvarchar(200) null,
    ResponsiblePersonName nvarchar(200) null,
    AddDate datetime null,
    PurchasingCycle int null,
    DeliveryLineBaseID int null,
    IsAutoGetLongitudeAndLatitude nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    CustomerName nvarchar(200) null,
    IsEnable nvarchar(200) null,
    IsNewAdd nvarchar(200) null,
    Note nvarchar(max) null,
    AddUserName nvarchar(200) null,
    ResponsiblePersonNo nvarchar(200) null,
    ModifyTime datetime null,
    ModifyPerson nvarchar(200) null
)
GO

create table ClientMoneyRecord (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    TicketCodeDate datetime null,
    CustomerName nvarchar(200) null,
    AllMoney decimal(18,2) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    AccountNo nvarchar(200) null,
    AccountName nvarchar(200) null,
    AddTime datetime null
)
GO

create table ClientNewGoodsApply (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    UserID nvarchar(200) null,
    UserName nvarchar(200) null,
    GoodsName nvarchar(200) null,
    ReqNumber int null,
    Addtime datetime null,
    Note nvarchar(max) null,
    State nvarchar(200) null,
    ImageUrl1 nvarchar(max) null,
    ImageUrl2 nvarchar(max) null,
    ImageUrl3 nvarchar(max) null,
    Leveal nvarchar(200) null,
    HandleNote nvarchar(max) null,
    HandleUserID nvarchar(200) null,
    HandleUserName nvarchar(200) null,
    HandleTime datetime null
)
GO

create table ClientParentGoodsCategory (
    CustomerCode nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    AddUser nvarchar(200) null,
    AddTime datetime null
)
GO

create table ClientPicture (
    ClientNo nvarchar(200) null,
    PictureUrl nvarchar(max) null,
    CustomerCode nvarchar(200) null,
    AddUser nvarchar(200) null,
    AddTime datetime null
)
GO

create table ClientPurchaseCarTable (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    userid nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    GoodsName nvarchar(200) null,
    DictContent nvarchar(200) null,
    SalePrice decimal(18,2) null,
    BuyNumber decimal(18,2) null,
    AddTime datetime null
)
GO

create table ClientRecommendation (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    RegistClientNo nvarchar(200) null,
    RecommendClientNo nvarchar(200) null,
    RecommendAccount nvarchar(200) null,
    ApplyID int null,
    RecommendType int null,
    ResponsiblePersonNameAdd nvarchar(200) null,
    ResponsiblePersonNameConnect nvarchar(200) null,
    AddTime datetime null
)
GO

create table ClientSearchRecord (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    Userid nvarchar(200) null,
    KeyWord nvarchar(200) null,
    SearchTime datetime null
)
GO

create table ClientStore (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    Area nvarchar(200) null,
    Tel nvarchar(200) null,
    AuditorState nvarchar(200) null,
    StoreNo nvarchar(200) null,
    StoreName nvarchar(200) null,
    Address nvarchar(200) null,
    StoreUser nvarchar(200) null,
    IsEnable nvarchar(200) null,
    AddTime datetime null,
    AccountNumner int null,
    AddUser nvarchar(200) null,
    ModiftyTime datetime null,
    ModiftyUser nvarchar(200) null,
    AuditorTime datetime null,
    Auditor nvarchar(200) null,
    AuditorNote nvarchar(max) null,
    PictureUrl nvarchar(max) null,
    LongitudeAndLatitude nvarchar(200) null
)
GO

create table ClientStoreAccountNo (
    CustomerCode nvarchar(200) null,
    StoreNo nvarchar(200) null,
    AccountNo nvarchar(200) null,
    IsDefault nvarchar(200) null,
    ModiftyTime datetime null,
    ModiftyUser nvarchar(200) null
)
GO

create table ClientUnboundRecord (
    UBTicketCode nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    ResponsiblePersonName nvarchar(200) null,
    LastPutOrderTime nvarchar(200) null,
    LastPutOrderDay int null,
    AddTime datetime null
)
GO

create table ClientVisitBySalesPerson (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    VisitTime datetime null,
    VisitType nvarchar(200) null,
    VisitAccount nvarchar(200) null,
    VisitNote nvarchar(max) null,
    IsValid nvarchar(200) null,
    AddTime datetime null
)
GO

create table CommanyAutoHandFiltration (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    IsEnable nvarchar(200) null,
    FilDate date null,
    AddTime datetime null,
    AddUser nvarchar(200) null,
    ModTime datetime null,
    ModUser nvarchar(200) null
)
GO

create table CompanyAutoHandleRecord (
    CustomerCode nvarchar(200) null,
    AddTime datetime null,
    Type nvarchar(200) null,
    State nvarchar(200) null,
    LogContetnt nvarchar(max) null,
    AddDate date null,
    ErrorJson nvarchar(max) null
)
GO

create table CompanyOnlinePayRecord (
    ID int identity(1,1) primary key,
    TicketCode nvarchar(200) null,
    AddUserID nvarchar(200) null,
    ShipmentState nvarchar(200) null,
    ShipmentTime datetime null,
    UseState nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    PayPlatform nvarchar(200) null,
    InMerchantNo nvarchar(200) null,
    MerchantNote nvarchar(max) null,
    AccountType nvarchar(200) null,
    Money decimal(18,2) null,
    PayTransaction_id nvarchar(200) null,
    AddTime datetime null,
    SourceType nvarchar(200) null,
    UseTime datetime null
)
GO

create table CompanyWxMsgPushMouldTable (
    xcxTempid nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    MouldName nvarchar(200) null,
    MouldValue nvarchar(max) null,
    MouldValueCn nvarchar(max) null
)
GO

create table CompanyWxMsgPushResultTable (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    MouldName nvarchar(200) null,
    MouldValueCn nvarchar(max) null,
    PushResult nvarchar(200) null,
    PushMsg nvarchar(max) null,
    PushTime datetime null,
    PushUser nvarchar(200) null,
    PushOpenid nvarchar(200) null,
    ReciverUser nvarchar(200) null
)
GO

create table CompanyWxSettingTable (
    ID int identity(1,1) primary key,
    DomainName nvarchar(200) null,
    XcxAppID nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    JSApiTicket nvarchar(max) null,
    JSApiTicketTimeOut datetime null,
    AccessTokenUnionid nvarchar(200) null,
    AccessTokenTimeOutUnionid datetime null,
    AccessToken nvarchar(max) null,
    AccessTokenTimeOut datetime null,
    XcxSecret nvarchar(200) null,
    WxAppID nvarchar(200) null,
    WxSecret nvarchar(200) null,
    PayHfMchID nvarchar(200) null,
    XcxYSID nvarchar(200) null,
    XcxAccess_token nvarchar(max) null,
    XcxAccess_tokenTime datetime null
)
GO

create table CouponAnnounce (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ActiveType nvarchar(200) null,
    Isenable nvarchar(200) null,
    BegDate datetime null,
    BegValue decimal(18,2) null,
    CouponName nvarchar(200) null,
    CouponNumerica decimal(18,2) null,
    CouponType nvarchar(200) null,
    DayNum int null,
    DisPlayBeg datetime null,
    DisPlayEnd datetime null,
    EffectTimeType nvarchar(200) null,
    EndDate datetime null,
    EndValue decimal(18,2) null,
    EnoughDiscount decimal(18,2) null,
    HourNum int null,
    MinuteNum int null,
    CouponNum int null
)
GO

create table CouponReceiveUseInf (
    ID int identity(1,1) primary key,
    CouponState nvarchar(200) null,
    UseTime datetime null,
    UseTicketCode nvarchar(200) null,
    Note nvarchar(max) null,
    CustomerCode nvarchar(200) null,
    GrantType nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    CouponID int null,
    CouponName nvarchar(200) null,
    EffectTimeType nvarchar(200) null,
    DayNum int null,
    ReceiveTime datetime null,
    DeadLine datetime null,
    AddName nvarchar(200) null
)
GO

create table Customer (
    CustomerCode nvarchar(200) null,
    CustomerTrueName nvarchar(200) null,
    LogoUrl nvarchar(max) null,
    RDC nvarchar(200) null,
    IsShowChannel nvarchar(200) null,
    XcxTestAccount nvarchar(200) null,
    CustomerName nvarchar(200) null,
    Tel nvarchar(200) null,
    Address nvarchar(200) null,
    ShopName nvarchar(200) null
)
GO

create table DeleteTicketCodeDetailInf (
    TicketID int null,
    CustomerCode nvarchar(200) null,
    ModeType nvarchar(200) null,
    TicketCode nvarchar(200) null,
    TicketDate datetime null,
    GoodsCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    DictContent nvarchar(200) null,
    Unit nvarchar(200) null,
    Quantity decimal(18,2) null,
    Buyprice decimal(18,2) null,
    GoodsAdress nvarchar(200) null,
    SupplierNo nvarchar(200) null,
    SupplierName nvarchar(200) null,
    NewGoodsCode nvarchar(200) null,
    NewGoodsName nvarchar(200) null,
    NewSpecificationID nvarchar(200) null,
    NewDictContent nvarchar(200) null,
    NewQuantity decimal(18,2) null,
    NewBuyprice decimal(18,2) null,
    NewGoodsAdress nvarchar(200) null,
    NewSupplierNo nvarchar(200) null,
    NewSupplierName nvarchar(200) null
)
GO

create table DeliverTicketCodeDetailFee (
    ID int identity(1,1) primary key,
    OrderTicket nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    TicketCode nvarchar(200) null,
    CustomerName nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    Address nvarchar(200) null,
    TrueMoney decimal(18,2) null,
    Recdate datetime null,
    FinancialpersonUserID nvarchar(200) null,
    Financialperson nvarchar(200) null,
    Accounttype nvarchar(200) null,
    IsEnable nvarchar(200) null,
    Note nvarchar(max) null,
    Auditor1Result nvarchar(200) null,
    Auditor1 nvarchar(200) null,
    Auditor1Time datetime null
)
GO

create table DeliverTicketCodeTotalFee (
    ID int identity(1,1) primary key,
    OrderTicket nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    BalanceMoney decimal(18,2) null,
    TicketCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    Address nvarchar(200) null,
    TelNo nvarchar(200) null,
    ResponsiblePersonName nvarchar(200) null,
    TicketCodeDate datetime null,
    OrderTicketTime datetime null,
    TicketType nvarchar(200) null,
    TotalSalePrice decimal(18,2) null,
    OldTotalDiscountAmount decimal(18,2) null,
    TotalDiscountAmount decimal(18,2) null,
    ModTotalMoney decimal(18,2) null,
    TotalTrueMoney decimal(18,2) null,
    ReturnMoney decimal(18,2) null,
    AddDate datetime null,
    AddPerson nvarchar(200) null,
    PackTicketCode nvarchar(200) null,
    BalanceOffsetMoney decimal(18,2) null,
    DeductionVolumeMoney decimal(18,2) null,
    Jstate nvarchar(200) null,
    Auditor2Note nvarchar(max) null
)
GO

create table DeliveryLineBase (
    ID int identity(1,1) primary key,
    LineName nvarchar(200) null,
    IsEnable nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    DriverName nvarchar(200) null
)
GO

create table Goods (
    GoodsID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    SaleNewPrice decimal(18,2) null,
    ProportionValue decimal(18,2) null,
    Note nvarchar(max) null,
    GoodsName nvarchar(200) null,
    SupplierNo nvarchar(200) null,
    SupplierName nvarchar(200) null,
    IsEnable nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    PurchseLockPrice nvarchar(200) null,
    CategoryName nvarchar(200) null,
    AddModifyTime datetime null,
    AddUserName nvarchar(200) null,
    DictContent nvarchar(200) null,
    DictCode nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    keyWord nvarchar(200) null,
    ThirdCagegoryID nvarchar(200) null,
    ThirdCategoryName nvarchar(200) null,
    MeasureUnit nvarchar(200) null,
    Rank nvarchar(200) null,
    Remark nvarchar(200) null
)
GO

create table GoodsBackWareHouseInfo (
    ID int identity(1,1) primary key,
    GoodsName nvarchar(200) null,
    DictContent nvarchar(200) null,
    BackQty decimal(18,2) null,
    BackTrueQty decimal(18,2) null,
    CertName nvarchar(200) null,
    CertTime datetime null,
    CustomerCode nvarchar(200) null,
    CreateDate date null,
    Note nvarchar(max) null,
    AddTime datetime null,
    AddName nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    TicketCode nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    InQty decimal(18,2) null,
    InTrueQty decimal(18,2) null,
    OutQty decimal(18,2) null,
    OutTrueQty decimal(18,2) null
)
GO

create table GoodsBanRecord (
    GoodsID int null,
    CustomerCode nvarchar(200) null,
    BanDate datetime null,
    BanType nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    CategoryName nvarchar(200) null,
    GoodsName nvarchar(200) null,
    OpUser nvarchar(200) null
)
GO

create table GoodsBuyBalancePriceInf (
    CustomerCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    PriceTime datetime null,
    AddModifyTime datetime null,
    BalancePrice decimal(18,2) null,
    GoodsName nvarchar(200) null,
    DictID int null,
    DictContent nvarchar(200) null,
    LastNum decimal(18,2) null,
    LastPrice decimal(18,2) null,
    RkTicketCode nvarchar(200) null,
    AddUserName nvarchar(200) null
)
GO

create table GoodsCategory (
    CustomerCode nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    SecondSort int null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    IsEnable nvarchar(200) null,
    AddModifyTime datetime null,
    AddUserName nvarchar(200) null,
    Note nvarchar(max) null
)
GO

create table GoodsChangePriceInf (
    ID int identity(1,1) primary key,
    GoodsName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    BasePrice decimal(18,2) null,
    UnitPrice decimal(18,2) null,
    AddModifyTime datetime null,
    AddUserName nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    ChangeType nvarchar(200) null,
    FixedOrPercent nvarchar(200) null,
    Numerical decimal(18,2) null,
    Area nvarchar(200) null
)
GO

create table GoodsChangePriceRule (
    CustomerCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    ChangeType nvarchar(200) null,
    FixedOrPercent nvarchar(200) null,
    Numerical decimal(18,2) null
)
GO

create table GoodsCheckInventoryDetail (
    ID int identity(1,1) primary key,
    SecondPerson nvarchar(200) null,
    SecondTime datetime null,
    SecondCheckState nvarchar(200) null,
    CheckPerson nvarchar(200) null,
    CheckTime datetime null,
    FirstCheckState nvarchar(200) null,
    TotalTrueInventory decimal(18,2) null,
    TotalInventory decimal(18,2) null,
    AddNum decimal(18,2) null,
    RedNum decimal(18,2) null,
    InOutTicket nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    TicketCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    DictContent nvarchar(200) null,
    GoodsCode nvarchar(200) null
)
GO

create table GoodsCheckInventoryTotal (
    State nvarchar(200) null,
    StateUser nvarchar(200) null,
    StateTime datetime null,
    TicketCode nvarchar(200) null,
    CustomerCode nvarchar(200) null
)
GO

create table GoodsCompetitorPriceInfo (
    CustomerCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    Competitor nvarchar(200) null,
    CompetitorPrice decimal(18,2) null,
    Note nvarchar(max) null,
    AddTime datetime null,
    AddUser nvarchar(200) null
)
GO

create table GoodsDrkInf (
    GoodsCode nvarchar(200) null,
    RKTicketCode nvarchar(200) null,
    CGTicketCode nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    RKDetailID int null,
    DictContent nvarchar(200) null,
    Qty decimal(18,2) null
)
GO

create table GoodsLocation (
    GoodsID int null,
    StoreHouseLocationID int null,
    CustomerCode nvarchar(200) null,
    CreateDate datetime null,
    CreateID int null,
    Creator nvarchar(200) null
)
GO

create table GoodsNewsAdd (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    DictContent nvarchar(200) null,
    ThirdCagegoryID nvarchar(200) null,
    ThirdCategoryName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    MeasureUnit nvarchar(200) null,
    SaleNewPrice decimal(18,2) null,
    ProportionValue decimal(18,2) null,
    KeyWord nvarchar(200) null,
    Channel nvarchar(200) null,
    Note nvarchar(max) null,
    SupplierCode nvarchar(200) null,
    SupplierName nvarchar(200) null,
    ModiftyUser nvarchar(200) null,
    ModiftyTime datetime null,
    Auditor1Result nvarchar(200) null,
    AddUser nvarchar(200) null,
    AddTime datetime null,
    Auditor1 nvarchar(200) null,
    Auditor1Time datetime null,
    Auditor1Note nvarchar(max) null
)
GO

create table GoodsNewsAdd_Pciture (
    CKID int null,
    ImagUrl nvarchar(max) null,
    Sort int null
)
GO

create table GoodsPictureInf (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    IsEnable nvarchar(200) null,
    PictureNum int null,
    GoodsName nvarchar(200) null,
    PictureUrl nvarchar(max) null,
    AddUseName nvarchar(200) null,
    AddTrueName nvarchar(200) null,
    AddTime datetime null,
    IsCoverPhoto nvarchar(200) null,
    VideoUrl nvarchar(max) null
)
GO

create table GoodsProfit (
    ID int identity(1,1) primary key,
    CKTicketCode nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    CKTicketCodeTime datetime null,
    OrderTicketCode nvarchar(200) null,
    UseName nvarchar(200) null,
    TrueName nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    DictContent nvarchar(200) null,
    Unit nvarchar(200) null,
    Quantity decimal(18,2) null,
    Buyprice decimal(18,2) null,
    SalePrice decimal(18,2) null,
    ReturnQuantity decimal(18,2) null,
    SaleTotalMoney decimal(18,2) null,
    BuyTotalMoney decimal(18,2) null,
    ReturnPrice decimal(18,2) null,
    ReturnTotalMoney decimal(18,2) null,
    BalanceMoney decimal(18,2) null
)
GO

create table GoodsReturnProfit (
    CustomerCode nvarchar(200) null,
    CustomerName nvarchar(200) null,
    PSTicketCode nvarchar(200) null,
    PSTicketCodeTime datetime null,
    OrderTicketCode nvarchar(200) null,
    ReturnTicketCode nvarchar(200) null,
    ReturnTicketCodeTime datetime null,
    UseName nvarchar(200) null,
    TrueName nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    Channel nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    DictContent nvarchar(200) null,
    Unit nvarchar(200) null,
    Quantity decimal(18,2) null,
    ReturnQuantity decimal(18,2) null,
    BuyPrice decimal(18,2) null,
    SalePrice decimal(18,2) null,
    ReturnPrice decimal(18,2) null,
    BuyTotalMoney decimal(18,2) null,
    SaleTotalMoney decimal(18,2) null,
    ReturnTotalMoney decimal(18,2) null,
    BalanceMoney decimal(18,2) null
)
GO

create table GoodsSplitInf (
    SplitGoodsCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    DictCode nvarchar(200) null,
    DictContent nvarchar(200) null,
    SalePrice decimal(18,2) null,
    Note nvarchar(max) null,
    CustomerCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    IsEnable nvarchar(200) null,
    IsUp nvarchar(200) null
)
GO

create table HtmlContentTable (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ModuleName nvarchar(200) null,
    Sign nvarchar(200) null,
    HtmlContent nvarchar(max) null
)
GO

create table LabRelateInfo (
    RelateMod nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    IsEnable nvarchar(200) null,
    RelateID nvarchar(200) null,
    LabType nvarchar(200) null,
    LabName nvarchar(200) null,
    PicUrl nvarchar(max) null
)
GO

create table MobileMenu_UserCommonUse (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    UserID nvarchar(200) null,
    MenuIDList nvarchar(max) null,
    ModifyTime datetime null
)
GO

create table PackListInfo (
    ID int identity(1,1) primary key,
    kfchtrue decimal(18,2) null,
    CertTime datetime null,
    CertName nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    PackTicketCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    CategoryName nvarchar(200) null,
    DictContent nvarchar(200) null,
    OrderQty decimal(18,2) null,
    kcQty decimal(18,2) null,
    CgState nvarchar(200) null,
    BuyerAcount nvarchar(200) null,
    BuyerName nvarchar(200) null,
    SupplierNo nvarchar(200) null,
    SupplierName nvarchar(200) null,
    kfch decimal(18,2) null,
    cgl decimal(18,2) null
)
GO

create table PackTicketRelationInfo (
    CustomerCode nvarchar(200) null,
    PackTicketCode nvarchar(200) null,
    CKTicketCode nvarchar(200) null,
    OrderTicketCode nvarchar(200) null
)
GO

create table ParentGoodsCategory (
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    ImgUrl nvarchar(max) null,
    IsEnable nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    FirstSort int null,
    AddModifyTime datetime null,
    AddUserName nvarchar(200) null,
    Note nvarchar(max) null
)
GO

create table ParentGoodsCategoryCustomSort (
    IsDel int null,
    MenuType int null,
    CustomerCode nvarchar(200) null,
    Sort int null,
    ParentCagegoryID nvarchar(200) null,
    CreateDate datetime null,
    CreateID int null,
    Creator nvarchar(200) null
)
GO

create table PhomeMainEditHtmlReadlyTable (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    userid nvarchar(200) null,
    MainEditID int null,
    ReadTime datetime null
)
GO

create table PhomeMainEditHtmlTable (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    Type nvarchar(200) null,
    htmlName nvarchar(200) null,
    EditHtml nvarchar(max) null,
    Sort int null,
    IsEnable nvarchar(200) null
)
GO

create table PhoneHomeBatchGoods (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ActivityTheme nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    Sort int null
)
GO

create table PhoneHomeBatchTable (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ActivityTheme nvarchar(200) null,
    Colour nvarchar(200) null,
    GoodsNum int null,
    Sort int null,
    IsEnable nvarchar(200) null
)
GO

create table PhoneHomeBannerTable (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    Type nvarchar(200) null,
    BannerUrl nvarchar(max) null,
    ActiveName nvarchar(200) null,
    ClieckType nvarchar(200) null,
    MainEditID nvarchar(200) null,
    Sort int null
)
GO

create table PhoneHomeAssemblyDetail (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    AssemblyNo nvarchar(200) null,
    ControlID nvarchar(200) null,
    ControlName nvarchar(200) null,
    CoverPicture nvarchar(max) null,
    ConSystemType nvarchar(200) null,
    ConValueID nvarchar(200) null,
    GoodsNum int null,
    Sort int null
)
GO

create table PhoneHomeControlGoods (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ControlID nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    Sort int null
)
GO

create table PhoneHomeLayoutAssembly (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ModuleNo nvarchar(200) null,
    AssemblyNo nvarchar(200) null,
    AssemblyName nvarchar(200) null,
    AssemblyType nvarchar(200) null,
    IsShowName nvarchar(200) null,
    NameColour nvarchar(200) null,
    [Rows] int null,
    [Columns] int null,
    Sort int null
)
GO

create table PhoneHomeLayoutType (
    CustomerCode nvarchar(200) null,
    LayoutType nvarchar(200) null
)
GO

create table PhoneHomeLayoutTypePar (
    CustomerCode nvarchar(200) null,
    LayoutType nvarchar(200) null,
    LayoutParameter nvarchar(200) null,
    ModuleNo nvarchar(200) null
)
GO

create table PictureBaseTable (
    url nvarchar(max) null,
    CustomerCode nvarchar(200) null,
    type nvarchar(200) null,
    Sign nvarchar(200) null,
    Json nvarchar(max) null,
    ModiftyUser nvarchar(200) null,
    ModiftyTime datetime null
)
GO

create table PsPrintOrder (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    TicketCode nvarchar(200) null,
    AddUser nvarchar(200) null,
    AddTime datetime null
)
GO

create table QuestionInfo (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    Question nvarchar(max) null,
    Answer nvarchar(max) null,
    Sort int null,
    IsEnable nvarchar(200) null
)
GO

create table ReturnTicketInfFee (
    ReturnTrueMoney decimal(18,2) null,
    TicketCodeTic nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    AddDate datetime null,
    TicketType nvarchar(200) null,
    TicketCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    ResponsiblePersonName nvarchar(200) null,
    ReturnNeedMoney decimal(18,2) null
)
GO

create table ServiceStandardInf (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    BeginNumber decimal(18,2) null,
    EndNumber decimal(18,2) null,
    StandardValue decimal(18,2) null
)
GO

create table StoreHouseLocation (
    ID int identity(1,1) primary key,
    LocationCode nvarchar(200) null,
    CustomerCode nvarchar(200) null
)
GO

create table SupplierInfo (
    ID int identity(1,1) primary key,
    SupplierNo nvarchar(200) null,
    SupplierName nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    IsEnable nvarchar(200) null,
    GoodsAddress nvarchar(200) null,
    ResponsiblePersonName nvarchar(200) null,
    ResponsiblePersonNo nvarchar(200) null,
    SupplierArea nvarchar(200) null,
    Address nvarchar(200) null,
    LegalTel nvarchar(200) null,
    Note nvarchar(max) null,
    AddTime datetime null,
    AddPerson nvarchar(200) null,
    ModifyPerson nvarchar(200) null,
    ModifyTime datetime null,
    SupplierRank nvarchar(200) null,
    LegalPerson nvarchar(200) null,
    Identityno nvarchar(200) null
)
GO

create table sys_Parameter (
    CustomerCode nvarchar(200) null,
    KeyType nvarchar(200) null,
    KeyValue nvarchar(max) null
)
GO

create table SysDict (
    DictCode nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    DictContent nvarchar(200) null,
    DictID int identity(1,1) primary key,
    Note nvarchar(max) null,
    AddModifyTime datetime null,
    AddUserName nvarchar(200) null
)
GO

create table SysLog (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    UserID nvarchar(200) null,
    LogContent nvarchar(max) null,
    LogType nvarchar(200) null,
    SysTicketCode nvarchar(200) null,
    EventType nvarchar(200) null,
    AddTime datetime null
)
GO

create table SystemLoginLog (
    CustomerCode nvarchar(200) null,
    LoginDomin nvarchar(200) null,
    LoginUserName nvarchar(200) null,
    LoginPassword nvarchar(200) null,
    LoginOpenid nvarchar(200) null,
    LoginUnionid nvarchar(200) null,
    LoginType nvarchar(200) null,
    LoginDate datetime null,
    LoginIsOk nvarchar(200) null,
    LoginMsg nvarchar(max) null,
    LoginResult nvarchar(max) null
)
GO

create table SysUser (
    CustomerCode nvarchar(200) null,
    UserName nvarchar(200) null,
    TrueName nvarchar(200) null,
    UserType nvarchar(200) null,
    IsLocked bit null,
    Password nvarchar(200) null,
    Openid nvarchar(200) null,
    UnionID nvarchar(200) null,
    XcxOpenid nvarchar(200) null,
    Tel nvarchar(200) null
)
GO

create table Tb_MobileMenu (
    ID int identity(1,1) primary key,
    MiniAppPath nvarchar(200) null,
    MenuName nvarchar(200) null,
    MenuType nvarchar(200) null,
    ParentName nvarchar(200) null,
    ParentSort int null,
    ChildSort int null,
    ImageUrl nvarchar(max) null,
    ViewUrl nvarchar(max) null,
    TaskName nvarchar(200) null
)
GO

create table Tb_MobileUserMenu (
    ID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    UserID nvarchar(200) null,
    MenuID int null,
    AddUser nvarchar(200) null,
    AddTime datetime null
)
GO

create table ThirdGoodsCategory (
    CustomerCode nvarchar(200) null,
    ThirdCagegoryID nvarchar(200) null,
    ThirdSort int null,
    ThirdCategoryName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    IsEnable nvarchar(200) null
)
GO

create table TicketCodeInf (
    CustomerCode nvarchar(200) null,
    AddDate date null,
    TicketType nvarchar(200) null,
    TicketCode nvarchar(200) null,
    AddTime datetime null
)
GO

create table TiketCodeRankInfo (
    Num int null,
    ClientName nvarchar(200) null,
    ClientNo nvarchar(200) null,
    AddUseName nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    ClientArea nvarchar(200) null,
    AddTime datetime null,
    AddTrueName nvarchar(200) null
)
GO

create table UserConnectPrint (
    CustomerCode nvarchar(200) null,
    UserID nvarchar(200) null,
    serviceId nvarchar(200) null,
    name nvarchar(200) null,
    ModiftyTime datetime null
)
GO

create table UserLikeTable (
    CustomerCode nvarchar(200) null,
    UserType nvarchar(200) null,
    Userid nvarchar(200) null,
    UserName nvarchar(200) null,
    LikeType nvarchar(200) null,
    UserLike nvarchar(max) null,
    ModifityTime datetime null
)
GO

create table UserPrintRecord (
    CustomerCode nvarchar(200) null,
    UserID nvarchar(200) null,
    TicketCode nvarchar(200) null,
    ModiftyTime datetime null,
    serviceId nvarchar(200) null,
    name nvarchar(200) null,
    ClientNo nvarchar(200) null
)
GO

create table WarehouseInTicket (
    TicketID int identity(1,1) primary key,
    TicketCode nvarchar(200) null,
    AddDate datetime null,
    TicketType nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    TotalQty decimal(18,2) null,
    TotalBuyAmount decimal(18,2) null,
    TotalDiscountAmount decimal(18,2) null,
    Auditor1 nvarchar(200) null,
    ProcessState nvarchar(200) null,
    TrueName nvarchar(200) null,
    Auditor5 nvarchar(200) null,
    Auditor5Time datetime null,
    Auditor5Result nvarchar(200) null,
    Auditor5Note nvarchar(max) null,
    OrderTicket nvarchar(200) null,
    RecordTime datetime null,
    Note nvarchar(max) null,
    Auditor1Time datetime null
)
GO

create table WarehouseInTicketDetail (
    ID int identity(1,1) primary key,
    TicketCode nvarchar(200) null,
    SupplierNo nvarchar(200) null,
    SupplierName nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    DictContent nvarchar(200) null,
    XqQuantity decimal(18,2) null,
    Quantity decimal(18,2) null,
    TrueQuantity decimal(18,2) null,
    Buyprice decimal(18,2) null,
    DiscountPrice decimal(18,2) null,
    PrivateWarehouseFlag nvarchar(200) null,
    BuyerAcount nvarchar(200) null,
    BuyerName nvarchar(200) null,
    GoodsAdress nvarchar(200) null,
    BuyerTime datetime null,
    BuyAmount decimal(18,2) null,
    DiscountAmount decimal(18,2) null,
    ReceiveAcount nvarchar(200) null,
    Note nvarchar(max) null,
    ConfirmPerson nvarchar(200) null,
    ConfirmTime datetime null,
    ReleaseState nvarchar(200) null,
    Auditor1 nvarchar(200) null,
    PackID int null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    Unit nvarchar(200) null,
    SalePrice decimal(18,2) null,
    RecomSuppliers nvarchar(200) null,
    Auditor1Result nvarchar(200) null
)
GO

create table WarehouseInTrueTicket (
    TicketID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    AddDate datetime null,
    Auditor1 nvarchar(200) null,
    ProcessState nvarchar(200) null,
    TotalAmount decimal(18,2) null,
    TicketCode nvarchar(200) null,
    Auditor5 nvarchar(200) null,
    Auditor5Time datetime null,
    Auditor5Result nvarchar(200) null,
    Auditor5Note nvarchar(max) null,
    TicTicketCode nvarchar(200) null,
    AddUserID nvarchar(200) null,
    TrueName nvarchar(200) null,
    TicketType nvarchar(200) null,
    PurchaseCode nvarchar(200) null,
    TotalQty decimal(18,2) null,
    RecordTime datetime null,
    HandCharge decimal(18,2) null,
    ConvertTicketCode nvarchar(200) null,
    Note nvarchar(max) null,
    Auditor1Time datetime null,
    Auditor1Result nvarchar(200) null,
    Auditor1Note nvarchar(max) null
)
GO

create table WarehouseInTrueTicketDetail (
    ID int identity(1,1) primary key,
    Amount decimal(18,2) null,
    TicketCode nvarchar(200) null,
    TicTicketCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    DictContent nvarchar(200) null,
    LotNumber nvarchar(200) null,
    Quantity decimal(18,2) null,
    PcsWgt decimal(18,2) null,
    RoomNO nvarchar(200) null,
    ProductionDate datetime null,
    ValueDate datetime null,
    Expiration int null,
    LotNumberNo nvarchar(200) null,
    Note nvarchar(max) null,
    Unit nvarchar(200) null,
    StoreID int null
)
GO

create table WareHouseOrderTicket (
    ID int identity(1,1) primary key,
    PayTransaction_id nvarchar(200) null,
    PayType nvarchar(200) null,
    TicketCode nvarchar(200) null,
    PayState nvarchar(200) null,
    PayMoney decimal(18,2) null,
    PayTime nvarchar(200) null,
    Paytrade_no nvarchar(200) null,
    PayIsFinish nvarchar(200) null,
    ClientNo nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    AddDate datetime null,
    TotalMoney decimal(18,2) null,
    BalanceOffsetMoney decimal(18,2) null,
    DeductionVolumeMoney decimal(18,2) null,
    TotalQty decimal(18,2) null,
    TotalSaleAmount decimal(18,2) null,
    Note nvarchar(max) null,
    TotalDiscountAmount decimal(18,2) null,
    ModName nvarchar(200) null,
    ModTime datetime null,
    TotalTrueServiceCharge decimal(18,2) null,
    State nvarchar(200) null,
    ExpirationTime datetime null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    Address nvarchar(200) null,
    TicketType nvarchar(200) null,
    AddName nvarchar(200) null,
    AddTime datetime null,
    TotalServiceCharge decimal(18,2) null,
    ResponsiblePersonName nvarchar(200) null,
    TicketCodeTic nvarchar(200) null,
    ConvertTicketCode nvarchar(200) null,
    CustomerName nvarchar(200) null,
    StoreNo nvarchar(200) null,
    Auditor1Result nvarchar(200) null,
    PackTicketCode nvarchar(200) null
)
GO

create table WareHouseOrderTicketDetail (
    GoodsCode nvarchar(200) null,
    TicketCode nvarchar(200) null,
    InDetailID int null,
    GoodsName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    DictContent nvarchar(200) null,
    Quantity decimal(18,2) null,
    SalePrice decimal(18,2) null,
    DiscountPrice decimal(18,2) null,
    SaleAmount decimal(18,2) null,
    DiscountAmount decimal(18,2) null,
    Buyprice decimal(18,2) null,
    Note nvarchar(max) null
)
GO

create table WarehouseOutTicket (
    TicketID int identity(1,1) primary key,
    TicketCode nvarchar(200) null,
    ClientName nvarchar(200) null,
    ClientNo nvarchar(200) null,
    Address nvarchar(200) null,
    ClientArea nvarchar(200) null,
    ModTotalQty decimal(18,2) null,
    TotalQty decimal(18,2) null,
    ModTotalMoney decimal(18,2) null,
    TotalMoney decimal(18,2) null,
    ModTotalServiceCharge decimal(18,2) null,
    Auditor4Note nvarchar(max) null,
    Auditor4 nvarchar(200) null,
    PrintTimes int null,
    PrintState nvarchar(200) null,
    IsPay nvarchar(200) null,
    Note nvarchar(max) null,
    BalanceOffsetMoney decimal(18,2) null,
    DeductionVolumeMoney decimal(18,2) null,
    CustomerCode nvarchar(200) null,
    AddDate datetime null,
    TotalTrueServiceCharge decimal(18,2) null,
    Auditor4Result nvarchar(200) null,
    Auditor4Time datetime null,
    CustomerName nvarchar(200) null,
    PayState nvarchar(200) null,
    PayMoney decimal(18,2) null,
    PayTransaction_id nvarchar(200) null,
    PayTime nvarchar(200) null,
    Paytrade_no nvarchar(200) null,
    OrderTicketTime datetime null,
    IsDisepatch nvarchar(200) null,
    ResponsiblePersonName nvarchar(200) null,
    TicketType nvarchar(200) null,
    TotalSaleAmount decimal(18,2) null,
    Auditor5 nvarchar(200) null,
    Auditor5Time datetime null,
    Auditor5Result nvarchar(200) null,
    Auditor5Note nvarchar(max) null,
    ConvertAddDate date null,
    PackTicketCode nvarchar(200) null,
    TrueName nvarchar(200) null,
    OrderTicket nvarchar(200) null,
    OrderAcount nvarchar(200) null,
    TotalDiscountAmount decimal(18,2) null,
    TotalReturnAmount decimal(18,2) null,
    TotalServiceCharge decimal(18,2) null,
    RecordTime datetime null,
    StoreNo nvarchar(200) null,
    Auditor1Result nvarchar(200) null,
    PayType nvarchar(200) null
)
GO

create table WarehouseOutTicketDetail (
    ID int identity(1,1) primary key,
    CarQuantity decimal(18,2) null,
    CarNo nvarchar(200) null,
    ConfirmState nvarchar(200) null,
    ConfirmPerson nvarchar(200) null,
    ConfirmTime datetime null,
    TrueQuantity decimal(18,2) null,
    Quantity decimal(18,2) null,
    DiscountPrice decimal(18,2) null,
    DiscountAmount decimal(18,2) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    GoodsName nvarchar(200) null,
    DictContent nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    TicketCode nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    Unit nvarchar(200) null,
    SalePrice decimal(18,2) null,
    SaleAmount decimal(18,2) null,
    IsAuto nvarchar(200) null,
    ReturnQuantity decimal(18,2) null,
    Note nvarchar(max) null,
    ConvetQty decimal(18,2) null,
    Buyprice decimal(18,2) null
)
GO

create table WarehouseOutTrueTicket (
    TicketID int identity(1,1) primary key,
    CustomerCode nvarchar(200) null,
    AddDate datetime null,
    Auditor1 nvarchar(200) null,
    ProcessState nvarchar(200) null,
    Auditor5 nvarchar(200) null,
    Auditor5Time datetime null,
    Auditor5Result nvarchar(200) null,
    Auditor5Note nvarchar(max) null,
    TicketCode nvarchar(200) null,
    TicTicketCode nvarchar(200) null,
    AddUserID nvarchar(200) null,
    TrueName nvarchar(200) null,
    TicketType nvarchar(200) null,
    TotalQty decimal(18,2) null,
    RecordTime datetime null,
    ConvertTicketCode nvarchar(200) null,
    TotalAmount decimal(18,2) null,
    Note nvarchar(max) null,
    Auditor1Time datetime null,
    Auditor1Result nvarchar(200) null
)
GO

create table WarehouseOutTrueTicketDetail (
    ID int identity(1,1) primary key,
    GoodsName nvarchar(200) null,
    DictContent nvarchar(200) null,
    Quantity decimal(18,2) null,
    PlateNumber nvarchar(200) null,
    ZcConfirmUser nvarchar(200) null,
    ZcConfirmTime datetime null,
    ZcConfirmQuantity decimal(18,2) null,
    TicketCode nvarchar(200) null,
    InDetailID int null,
    PsDetailID int null,
    GoodsCode nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    RoomNO nvarchar(200) null,
    LotNumber nvarchar(200) null,
    LotNumberNo nvarchar(200) null,
    ProductionDate datetime null,
    Expiration int null,
    ValueDate datetime null,
    PcsWgt decimal(18,2) null,
    TicTicketCode nvarchar(200) null,
    Amount decimal(18,2) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    Unit nvarchar(200) null,
    ConvetQty decimal(18,2) null,
    StoreID int null,
    ChargeMethod nvarchar(200) null,
    PrivateWarehouseFlag nvarchar(200) null,
    GoodsLotNumber nvarchar(200) null,
    Provider nvarchar(200) null,
    ProjectNo nvarchar(200) null,
    GoodsNumber nvarchar(200) null,
    CountryNo nvarchar(200) null,
    OldInCount decimal(18,2) null,
    RKTicketCode nvarchar(200) null,
    ContractNo nvarchar(200) null,
    Note nvarchar(max) null,
    ZcWorkUser nvarchar(200) null
)
GO

create table WareHousePackList (
    TicketCode nvarchar(200) null,
    AddDate datetime null,
    CustomerCode nvarchar(200) null,
    TotalQty decimal(18,2) null,
    TotalSaleAmount decimal(18,2) null,
    TotalDiscountAmount decimal(18,2) null,
    ProcessState nvarchar(200) null,
    RecordPerson nvarchar(200) null,
    RecordTime datetime null
)
GO

create table WareHouseReturnTicket (
    TicketCodeTic nvarchar(200) null,
    ConvrTicket nvarchar(200) null,
    TicketCode nvarchar(200) null,
    CustomerCode nvarchar(200) null,
    CustomerName nvarchar(200) null,
    AddDate datetime null,
    ConvertAddDate date null,
    ClientNo nvarchar(200) null,
    ClientName nvarchar(200) null,
    ClientArea nvarchar(200) null,
    UserName nvarchar(200) null,
    TrueName nvarchar(200) null,
    TicketType nvarchar(200) null,
    ConvrTicketTime datetime null,
    RecordTime datetime null,
    TotalQty decimal(18,2) null,
    TotalDiscountAmount decimal(18,2) null,
    TicketStare nvarchar(200) null,
    Auditor1 nvarchar(200) null,
    IsReturn nvarchar(200) null,
    CgConUser nvarchar(200) null,
    Auditor4 nvarchar(200) null,
    Auditor3 nvarchar(200) null,
    Auditor2Result nvarchar(200) null,
    TotalSaleAmount decimal(18,2) null,
    Auditor2 nvarchar(200) null,
    Auditor2Time datetime null,
    Auditor2Note nvarchar(max) null,
    Auditor3Time datetime null,
    Auditor3Note nvarchar(max) null,
    Auditor4Time datetime null,
    Auditor4Note nvarchar(max) null,
    Auditor1Result nvarchar(200) null,
    CgConTime datetime null,
    Auditor1Time datetime null,
    SourceType nvarchar(200) null,
    Note nvarchar(max) null,
    ToVoidUserName nvarchar(200) null,
    ToVoidTrueName nvarchar(200) null,
    ToVoidTiem datetime null
)
GO

create table WareHouseReturnTicketDetail (
    ID int identity(1,1) primary key,
    TicketCodeTic nvarchar(200) null,
    TicketCode nvarchar(200) null,
    GoodsCode nvarchar(200) null,
    GoodsName nvarchar(200) null,
    CagegoryID nvarchar(200) null,
    CategoryName nvarchar(200) null,
    ParentCagegoryID nvarchar(200) null,
    ParentCagegoryName nvarchar(200) null,
    SpecificationID nvarchar(200) null,
    DictContent nvarchar(200) null,
    Unit nvarchar(200) null,
    Quantity decimal(18,2) null,
    ReturnQuantity decimal(18,2) null,
    DiscountPrice decimal(18,2) null,
    DiscountAmount decimal(18,2) null,
    OutDetailID int null,
    GoodsState nvarchar(200) null,
    CgJsNoe nvarchar(200) null,
    PsConQuantifty decimal(18,2) null,
    BkyQuantifty decimal(18,2) null,
    CgBsNum decimal(18,2) null,
    CgRkNum decimal(18,2) null,
    CgXsFzNum decimal(18,2) null,
    CgTgNum decimal(18,2) null,
    SjConNote nvarchar(max) null,
    SjConUserName nvarchar(200) null,
    SjConTrueName nvarchar(200) null,
    SjConTime datetime null,
    KGConQuantifty decimal(18,2) null,
    KGConNote nvarchar(max) null,
    KGConUserName nvarchar(200) null,
    KGConTrueName nvarchar(200) null,
    KGConTime datetime null,
    SaleAmount decimal(18,2) null,
    CgBsNumNote nvarchar(max) null,
    CgRkNumNote nvarchar(max) null,
    CgXsFzNumNote nvarchar(max) null,
    CgTgNumNote nvarchar(max) null,
    SupplierNo nvarchar(200) null,
    SupplierName nvarchar(200) null,
    TgQuantity decimal(18,2) null,
    TrueQuantity decimal(18,2) null,
    BfQuantity decimal(18,2) null,
    SaletPrice decimal(18,2) null,
    PsConUserName nvarchar(200) null,
    PsConTrueName nvarchar(200) null,
    ReturnNote nvarchar(max) null
)
GO

create table WareHouseReturnTicketDetailPic (
    CustomerCode nvarchar(200) null,
    TicketCodeTic nvarchar(200) null,
    DetailID int null,
    UserType nvarchar(200) null,
    DeleteMark int null,
    PicUrl nvarchar(max) null,
    AddUser nvarchar(200) null,
    AddTime datetime null,
    GoodsType nvarchar(200) null
)
GO

create table WorkAuthDeliveryLine (
    DeliveryLineBaseID int null,
    CustomerCode nvarchar(200) null,
    UserName nvarchar(200) null
)
GO

create table WorkerAreaInf (
    Area nvarchar(200) null,
    woId nvarchar(200) null,
    CustomerCode nvarchar(200) null
)
GO

create table WorkerCarInfo (
    CarNo nvarchar(200) null,
    woId nvarchar(200) null,
    CustomerCode nvarchar(200) null
)
GO


create view ClientAccountInfoView as
select ID, CustomerCode, AccountNo, AccountName, Password, ClientNo, ClientName, ClientArea, MajorSub, IsLocked, Openid, UnionID, XcxOpenid
from ClientAccountInfo
GO

create view ClientStoreView as
select s.*, c.ClientName
from ClientStore as s left join ClientInfo as c on s.CustomerCode=c.CustomerCode and s.ClientNo=c.ClientNo
GO

create view ClientStoreAccountNoView as
select a.CustomerCode, a.StoreNo, a.AccountNo, a.IsDefault, s.StoreName, s.Address, s.Area, s.Tel, s.StoreUser, s.IsEnable, s.AuditorState,
    s.PictureUrl, s.LongitudeAndLatitude, s.ClientNo, c.AccountName, c.IsLocked, c.Openid, c.UnionID
from ClientStoreAccountNo as a
inner join ClientStore as s on a.CustomerCode=s.CustomerCode and a.StoreNo=s.StoreNo
left join ClientAccountInfo as c on a.CustomerCode=c.CustomerCode and a.AccountNo=c.AccountNo
GO

create view ClientAccountInventoryView as
select d.ID, h.CustomerCode, h.ClientNo, d.GoodsCode, d.GoodsName, d.CagegoryID, d.CategoryName, d.ParentCagegoryID, d.ParentCagegoryName,
    d.SpecificationID, d.DictContent, d.LotNumber, d.SalePrice, d.DiscountPrice,
    CONVERT(decimal(18,2), d.Quantity - ISNULL((select sum(c.Quantity) from ClientAccountCarryTicketDetail as c inner join ClientAccountCarryTicket as t on c.SysTicketCode=t.SysTicketCode
        where c.StockDetailID=d.ID and ISNULL(t.TicState,'')<>'已作废'), 0)) as Inventory
from ClientAccountStockTicketDetail as d
inner join ClientAccountStockTicket as h on d.SysTicketCode=h.SysTicketCode
where ISNULL(h.TicState,'')<>'已作废'
GO

create view ClientComGoodsView as
select a.CustomerCode, a.AccountNo, c.ClientNo, g.GoodsCode, g.GoodsName, g.DictCode, g.DictContent, g.SaleNewPrice, g.ProportionValue,
    g.CagegoryID, g.CategoryName, g.Note, g.IsEnable, ISNULL(s.IsEnable, '是') as gyEnable
from ClientCommonGoods as a
inner join Goods as g on a.CustomerCode=g.CustomerCode and a.GoodsCode=g.GoodsCode
left join ClientAccountInfo as c on a.CustomerCode=c.CustomerCode and a.AccountNo=c.AccountNo
left join SupplierInfo as s on g.CustomerCode=s.CustomerCode and g.SupplierNo=s.SupplierNo
GO

create view CompanyWxPushMsgUserView as
select CustomerCode, UserType as Type, UserName, TrueName, Openid, UnionID, XcxOpenid
from SysUser
where Openid is not null and Openid<>''
GO

create view CouponAnnounceView as
select a.*, (select count(*) from CouponReceiveUseInf as r where r.CouponID=a.ID) as UseNumber
from CouponAnnounce as a
GO

create view GoodsChangePriceInfView as
select g.CustomerCode, r.Area, g.GoodsCode, g.GoodsName, g.DictCode, g.DictContent, ISNULL(p.UnitPrice, g.SaleNewPrice) as SaleNewPrice,
    g.KeyWord, g.Rank, g.ProportionValue, g.Note, g.IsEnable, g.CagegoryID, g.CategoryName, g.ParentCagegoryID, g.ParentCagegoryName,
    g.ThirdCagegoryID, g.ThirdCategoryName
from Goods as g
inner join AreaInf as r on g.CustomerCode=r.CustomerCode
left join GoodsChangePriceInf as p on p.CustomerCode=g.CustomerCode and p.GoodsCode=g.GoodsCode and p.Area=r.Area
GO

create view GoodsCheckInventoryDetailView as
select d.*, g.CagegoryID, g.CategoryName, g.ParentCagegoryID, g.ParentCagegoryName, g.DictCode as SpecificationID, g.MeasureUnit as Unit
from GoodsCheckInventoryDetail as d
left join Goods as g on d.CustomerCode=g.CustomerCode and d.GoodsCode=g.GoodsCode
GO

create view GoodsCheckInventoryTotalView as
select t.CustomerCode, t.TicketCode, t.State, t.StateUser, t.StateTime, count(d.ID) as TotalSKU,
    sum(case when d.FirstCheckState='已完成' then 1 else 0 end) as FirstCheckSKU,
    sum(case when d.SecondCheckState='已完成' then 1 else 0 end) as SecondCheckSKU,
    sum(d.RedNum) as ReduceNum, sum(d.TotalInventory) as TotalInventory, sum(d.TotalTrueInventory) as TotalTrueInventory
from GoodsCheckInventoryTotal as t
left join GoodsCheckInventoryDetail as d on t.CustomerCode=d.CustomerCode and t.TicketCode=d.TicketCode
group by t.CustomerCode, t.TicketCode, t.State, t.StateUser, t.StateTime
GO

create view GoodsPictureInfSingleView_yas as
select * from GoodsPictureInf
where ID in (select min(ID) from GoodsPictureInf where IsEnable='启用' group by CustomerCode, GoodsCode)
GO

create view GoodsRankPriceView as
select CustomerCode, GoodsCode, min(UnitPrice) as RankPrice
from GoodsChangePriceInf
group by CustomerCode, GoodsCode
GO

create view WareHouseInTicketDetailView as
select d.*, h.CustomerCode, h.AddDate
from WarehouseInTicketDetail as d
inner join WarehouseInTicket as h on d.TicketCode=h.TicketCode
GO

create view WarehouseInTrueTicketDetailView as
select d.*, d.ID as PackID, h.CustomerCode, h.AddDate, h.Auditor1, h.ProcessState
from WarehouseInTrueTicketDetail as d
inner join WarehouseInTrueTicket as h on d.TicketCode=h.TicketCode
GO

create view WareHouseOutTicketDeatilView as
select d.*, h.CustomerCode, h.AddDate, h.ClientNo, h.ClientName, h.ClientArea, h.OrderTicketTime, h.IsDisepatch, h.ResponsiblePersonName,
    h.TotalQty, l.LineName
from WarehouseOutTicketDetail as d
inner join WarehouseOutTicket as h on d.TicketCode=h.TicketCode
left join ClientInfo as c on h.CustomerCode=c.CustomerCode and h.ClientNo=c.ClientNo
left join DeliveryLineBase as l on c.DeliveryLineBaseID=l.ID
GO

create view WarehouseOutTrueTicketDetailView as
select d.*, h.CustomerCode, h.AddDate
from WarehouseOutTrueTicketDetail as d
inner join WarehouseOutTrueTicket as h on d.TicketCode=h.TicketCode
GO

-- Stock per stock-in lot: the lot's quantity less what stock-out lines took from it (InDetailID); voided stock-in tickets ('已作废') hold none.
create view InventoryView as
select d.*, h.CustomerCode, h.AddDate,
    d.Quantity - ISNULL((select sum(o.Quantity) from WarehouseOutTrueTicketDetail as o where o.InDetailID=d.ID), 0) as Inventory
from WarehouseInTrueTicketDetail as d
inner join WarehouseInTrueTicket as h on d.TicketCode=h.TicketCode
where ISNULL(h.ProcessState, '')<>'已作废'
GO

create view WareHousePackListV2View as
select p.*, w.AddDate, g.ParentCagegoryID, g.ParentCagegoryName
from PackListInfo as p
inner join WareHousePackList as w on p.CustomerCode=w.CustomerCode and p.PackTicketCode=w.TicketCode
left join Goods as g on p.CustomerCode=g.CustomerCode and p.GoodsCode=g.GoodsCode
GO

create view WareHouseReturnTicketDetailView as
select d.*, h.CustomerCode, h.TicketStare, h.ConvrTicket, h.TicketType, h.Auditor1Result, h.AddDate, h.IsReturn
from WareHouseReturnTicketDetail as d
inner join WareHouseReturnTicket as h on d.TicketCodeTic=h.TicketCodeTic
GO

-- Stock per goods: received (in true tickets) minus sent (out true tickets) once Auditor5Result is '已处理';
-- lines of tickets not processed yet are counted apart as waiting (wsp) quantities.
create view GoodsInventoryView as
select g.CustomerCode, g.GoodsCode, g.GoodsName, g.DictContent,
    ISNULL((select sum(d.Quantity) from WarehouseInTrueTicketDetail as d inner join WarehouseInTrueTicket as h on d.TicketCode=h.TicketCode
        where h.CustomerCode=g.CustomerCode and d.GoodsCode=g.GoodsCode and h.Auditor5Result='已处理'), 0) as InQty,
    ISNULL((select sum(d.Quantity) from WarehouseOutTrueTicketDetail as d inner join WarehouseOutTrueTicket as h on d.TicketCode=h.TicketCode
        where h.CustomerCode=g.CustomerCode and d.GoodsCode=g.GoodsCode and h.Auditor5Result='已处理'), 0) as TotalOutQty,
    ISNULL((select sum(d.Quantity) from WarehouseInTrueTicketDetail as d inner join WarehouseInTrueTicket as h on d.TicketCode=h.TicketCode
        where h.CustomerCode=g.CustomerCode and d.GoodsCode=g.GoodsCode and ISNULL(h.Auditor5Result, '')<>'已处理'), 0) as InwspQuantity,
    ISNULL((select sum(d.Quantity) from WarehouseOutTrueTicketDetail as d inner join WarehouseOutTrueTicket as h on d.TicketCode=h.TicketCode
        where h.CustomerCode=g.CustomerCode and d.GoodsCode=g.GoodsCode and ISNULL(h.Auditor5Result, '')<>'已处理'), 0) as OutwspQuantity
from Goods as g
GO

-- TotalInventory: in stock; SjInventory: in stock plus waiting to come in; SpInventory: in stock less waiting to go out.
create view BalanceInventoryPriceView as
select CustomerCode, GoodsCode, GoodsName, DictContent, TotalOutQty, InwspQuantity, OutwspQuantity, InQty - TotalOutQty as TotalInventory,
    InQty - TotalOutQty + InwspQuantity as SjInventory, InQty - TotalOutQty - OutwspQuantity as SpInventory
from GoodsInventoryView
GO

create view BalanceInventoryView as
select CustomerCode, GoodsCode, GoodsName, DictContent, TotalOutQty, SpInventory
from BalanceInventoryPriceView
GO

-- Inventory counted apart per store: out true ticket lines not yet processed.
create view BalanceBkyInventoryDetailView as
select h.CustomerCode, d.GoodsCode, d.StoreID, sum(d.Quantity) as BkyTotalInvent
from WarehouseOutTrueTicketDetail as d
inner join WarehouseOutTrueTicket as h on d.TicketCode=h.TicketCode
where ISNULL(h.Auditor5Result, '')<>'已处理'
group by h.CustomerCode, d.GoodsCode, d.StoreID
GO

create procedure GetGoodsNewInventory @DeadTime datetime, @CustomerCode nvarchar(200), @GoodsCode nvarchar(200)
as
begin
    select ISNULL((select sum(d.Quantity) from WarehouseInTrueTicketDetail as d inner join WarehouseInTrueTicket as h on d.TicketCode=h.TicketCode
            where h.CustomerCode=@CustomerCode and d.GoodsCode=@GoodsCode and h.AddDate<=@DeadTime), 0)
        - ISNULL((select sum(d.Quantity) from WarehouseOutTrueTicketDetail as d inner join WarehouseOutTrueTicket as h on d.TicketCode=h.TicketCode
            where h.CustomerCode=@CustomerCode and d.GoodsCode=@GoodsCode and h.AddDate<=@DeadTime), 0) as InventoryQuantity;
end
GO

create procedure PcBalanceTicketDtail @ticketCode nvarchar(200), @CustomerCode nvarchar(200)
as
begin
    select d.GoodsCode, d.GoodsName, d.CategoryName, d.DictContent, sum(d.Quantity) as OrderQty, ISNULL(max(s.TotalInventory), 0) as kcQty
    from WareHouseOrderTicketDetail as d
    inner join WareHouseOrderTicket as h on d.TicketCode=h.TicketCode
    left join BalanceInventoryPriceView as s on s.CustomerCode=h.CustomerCode and s.GoodsCode=d.GoodsCode
    where h.CustomerCode=@CustomerCode and h.PackTicketCode=@ticketCode
    group by d.GoodsCode, d.GoodsName, d.CategoryName, d.DictContent;
end
GO

create procedure GetGoodsCgPsInfo @CustomerCode nvarchar(200), @BeginDate nvarchar(50), @EndDate nvarchar(50)
as
begin
    select CONVERT(varchar(100), x.AddDate, 23) as AddDate, x.GoodsCode, x.GoodsName, x.DictContent,
        CONVERT(decimal(18,2), sum(x.CgQty)) as CgQty, CONVERT(decimal(18,2), sum(x.PsQty)) as PsQty
    from (select AddDate, GoodsCode, GoodsName, DictContent, Quantity as CgQty, 0 as PsQty from WareHouseInTicketDetailView
            where CustomerCode=@CustomerCode
          union all
          select AddDate, GoodsCode, GoodsName, DictContent, 0, Quantity from WareHouseOutTicketDeatilView
            where CustomerCode=@CustomerCode) as x
    where CONVERT(varchar(100), x.AddDate, 23)>=@BeginDate and CONVERT(varchar(100), x.AddDate, 23)<=@EndDate
    group by CONVERT(varchar(100), x.AddDate, 23), x.GoodsCode, x.GoodsName, x.DictContent
    order by AddDate, x.GoodsName;
end
GO
