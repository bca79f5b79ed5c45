-- Tables, sequences and views that the jobs and the library read and write, in their plainest form.

-- Library: Ldcommon.getsetupparameters, checklockstatus
CREATE TABLE setupparameters (firmnumber varchar(10), financialyear varchar(9), fromdate date, todate date);
CREATE TABLE modulelock (firmnumber varchar(10), modulecode varchar(2), lockdate date);

-- Library: LdAddon.getBenmaster, getSettlementmaster, getslipbook
-- (also read by poatonbfcinstruction, joined to primaryholdermaster)
CREATE TABLE benmaster (benficiaryid varchar(16), benficiaryaccno varchar(16), firmno numeric, dpnumber varchar(16), applicantid varchar(16),
    applicant varchar(100), benpcode varchar(20), poboxno varchar(20), address1 varchar(100), address2 varchar(100), address3 varchar(100),
    city varchar(50), pincode varchar(10), department varchar(20), relationship_mngr varchar(20), co_rm_code varchar(20), cur_dealer_code varchar(20),
    phone varchar(20), email varchar(100), pledgeflg numeric, dpcbirefno varchar(20), maxendellimit numeric, endelflg numeric, stlicerflag numeric,
    rootid varchar(20), introducer varchar(20), insttype varchar(10), approvedscrips varchar(10), approvedscrips_closing_dt date,
    active numeric(1), stopdebit numeric, boboid varchar(16), boid varchar(16), family varchar(20), insubdealer varchar(20),
    bgtmmembers varchar(20), teamleader_code varchar(20));
CREATE TABLE settlementmaster (firmnumber varchar(10), exchangecode varchar(10), booktypecode varchar(10), settlementno numeric);
CREATE SCHEMA rscorporation;
CREATE TABLE rscorporation.sfs_exchangebook (expcode varchar(10), character varchar(10), exchange_pctyear varchar(9),
    exchange_pctexchangecode numeric, lastupdateno numeric NOT NULL, lastdot numeric NOT NULL, lastupdatedot numeric, lastupdatedon varchar(20));

-- Library: Ldmasters.getdpmaster, getSeriesmaster
CREATE TABLE sett_dp (dpid varchar(16), boid varchar(16), dpname varchar(100), address1 varchar(100), address2 varchar(100),
    address3 varchar(100), city varchar(50), pin varchar(10), tel varchar(20), fax varchar(20), emailid varchar(100),
    contactperson varchar(100), designation varchar(50), usertype varchar(10), usercode varchar(20), bankname varchar(100),
    bankbranch varchar(100), dpbankbacnum varchar(30), ifsccode varchar(20), micrcode varchar(20), dpperbankname varchar(100),
    bankcrd varchar(30), bankatm varchar(30), bankcustid varchar(30), bankaddress varchar(200), bankemailid varchar(100),
    dptaxid varchar(30), dpitapan varchar(20), bankphone varchar(20), typeofaccount varchar(10), cmbpid varchar(16));
CREATE TABLE seriesmst (code varchar(10), series_code varchar(10), authorise numeric, datelock varchar(1), lockmonth numeric, lockdate date);

-- poatobenSms
CREATE TABLE dpdpminformation (firmnumber varchar(10), financialyear varchar(9), acctcode varchar(20), conname varchar(100),
    custodyacctid varchar(20), idmobile varchar(20), isactive numeric(1), accounttableid numeric(3) NOT NULL);

-- poatobenmarginshortfall (schema <gcCmpprefix>_trn)
CREATE SCHEMA poa_trn;
CREATE TABLE poa_trn.trnpoatobenmarginmsf (firmnumber varchar(10), rundate date, updatetype char(1), customerid varchar(20),
    acctcode varchar(20), uploadid numeric, shortfall numeric, stockvalue numeric);
CREATE TABLE poa_trn.trnpoatobeninstrolimit (firmnumber varchar(10), rundate date, updatetype char(1), customerid varchar(20),
    accountcode varchar(20), uploadid numeric, yiuploadid numeric, instructedvalue numeric);

-- setPoastkupdate (schema Firm<gcFirmnumber>, here firm 001)
CREATE SCHEMA firm001;
CREATE TABLE firm001.files (id varchar(10), rmtrl varchar(10), rmtrlmatch varchar(10), sugpoapct numeric(18,2),
    sugpoaamt numeric(18,2), sugpoaupdt date, sugpoarmid1 varchar(10));

-- setOFSstatusupdate
CREATE SCHEMA intlive;
CREATE TABLE intlive.poasetup (firmnumber varchar(10), subinstructionid varchar(10), poaregnumb varchar(10), poanumb varchar(10),
    ofsauth varchar(12), ofsposted varchar(2), ofsauthdate date, ofsposteddate date, poaoutsobl numeric(18,2), poastatus varchar(30));

-- Offerforsellmarketinstruction
CREATE TABLE customer_account (firm_number numeric, family_code varchar(20), customer_code varchar(20), account_no varchar(20),
    record_status varchar(1), customer_acc_owtype varchar(2), customer_acc_owtype2 varchar(2), branch_code varchar(20),
    sub_broker_code varchar(20), dealer_code varchar(20), cur_dealer_code varchar(20), team_leader_code varchar(20),
    introducer_code varchar(20), relationship_mgr varchar(20));
CREATE TABLE beneficiary_det (beneficiary_code varchar(20), filler_2 varchar(10), folio_no varchar(16), record_status varchar(1), from_date date);
CREATE TABLE broker_transaction (order_no varchar(20), trade_no varchar(20), order_dtls_seqno numeric, net_qty numeric, trade_rate numeric,
    obligation_yn varchar(1), opening_closing_yn varchar(1), isin_code varchar(12), exchange_code varchar(10), remarks varchar(200),
    cp_code varchar(20), beneficiary_client_code varchar(20), beneficiary_acc_no varchar(16), order_date date, trade_date date);
CREATE TABLE bo_account_details (bo_acc_dtls_seqid numeric, firm_number numeric, bo_acc_no varchar(16), beneficiary_name varchar(100));

-- setOfferforsellupdate
CREATE TABLE torrelia_poa_sent_details (prof_inst_id varchar(20), prof_seq_no varchar(40), firm_number varchar(4), bo_id varchar(16),
    order_no varchar(20), order_seq_no numeric, settlement_no varchar(20), offer_or_obligation varchar(1), order_qty numeric,
    exec_qty numeric, isin_code varchar(12), exchange_code varchar(10), instruction_date date, security_hold_qty numeric,
    market_rate numeric, instruction_remarks varchar(200), order_date date, trade_date date);
CREATE TABLE td_rmks_tmp (bo_id varchar(16), order_no varchar(20), order_seq_no numeric, settlement_no varchar(20), offer_or_obligation varchar(1),
    order_qty numeric, exec_qty numeric, isin_code varchar(12), exchange_code varchar(10), security_hold_qty numeric, market_rate numeric,
    remarks varchar(200), order_date date, trade_date date);
CREATE TABLE ft_t_ob (order_no varchar(20), order_seq_no numeric, obligation_marking varchar(1));
CREATE TABLE obpending_trans_check (order_no1 varchar(20), order_seq_no1 numeric, firm_number varchar(4), bride_number1 varchar(20),
    observation_yn1 varchar(1), bo_id1 varchar(16));
CREATE SEQUENCE kms_seq;

-- Offerforsellexport
CREATE TABLE n_dppo (firmnumber varchar(10), partnercode varchar(20), scripcode varchar(20));
CREATE TABLE n_partner (firmnumber varchar(10), partnercode varchar(20), tradingpartnercode varchar(20), clientcode varchar(20),
    title varchar(10), partnername varchar(50), middlename varchar(50), lastname varchar(50), dpid varchar(16), dpvariable varchar(20),
    bomaccno varchar(20), panno varchar(10), demat varchar(20), utinumber varchar(20), familycode varchar(20), subfamilycode varchar(20),
    dealercode varchar(20), currdealercode varchar(20), teamleadercode varchar(20), introducercode varchar(20), relationshipcode varchar(20));
CREATE TABLE n_scripmaster (firmnumber varchar(10), scripcode varchar(20), symbol varchar(20), scripname varchar(100));
CREATE TABLE n_partnerhosubbranch (firmnumber varchar(10), tradingpartnercode varchar(20), partnerbranchid varchar(20), poasel numeric(1));
CREATE TABLE n_dppoavl (firmnumber varchar(10), partnercode varchar(20), scripcode varchar(20), transactionqty numeric(18,3),
    transactionvariable varchar(20), isin varchar(12), transactiontype varchar(10), poatitraxmlfiledate timestamp(0),
    poatitraxmlexchange varchar(10), poatitraxml numeric(1));

-- Offerforbuymarketinstruction
CREATE TABLE hpasys_dmat_rep (firm_nu varchar(10), bp_id varchar(16), bpclass varchar(10), set_id varchar(30), txn_codex varchar(4),
    scrip_cd varchar(20), isin varchar(12), tr_ind char(1), quantity numeric, poa_flag varchar(1));
CREATE TABLE client_master (scripcode varchar(20), cltcategory varchar(20), pr_ng varchar(20));
-- (also written by poatonbfcUpdation, with the shape of principal)
CREATE TABLE beneficiary (firm_nu varchar(10), cltdpno varchar(16), dpid varchar(16), deactive_date date,
    toino numeric, toqty numeric, compcode varchar(20), slipno varchar(20), todate date, filname varchar(10), cltid varchar(20),
    lupdate timestamp(0), luserid varchar(20), cmbpid varchar(20), segment varchar(20), scripcode varchar(20));
CREATE TABLE pa_master (a1_ag varchar(16), ben_id varchar(16), br_nch varchar(20), pr_ng varchar(20));
CREATE TABLE hpasys_corporate_actn_mst (scrip_cd varchar(20), transaction_code varchar(20), corp_eff_date date);
CREATE TABLE hpasys_live_corporate_actn_mst (scrip_cd varchar(20), isin_cd_ctd varchar(20), transaction_code varchar(20), corp_eff_date date);

-- Offerforbuynonpoamarketinstruction
CREATE TABLE csmdpbac (ccdp001ccid varchar(20), ccdp002branch varchar(10), ccdp003 varchar(16), ccdp004parent varchar(10), ccdp007 varchar(10),
    cdp_boid varchar(16), ncmpcrisiliclosed numeric, boidblocked varchar(10));
CREATE TABLE csmsysctrl2 (ccms001accid varchar(20), ccms030 varchar(16), ccms031 varchar(16), ccms048 varchar(100));
CREATE TABLE csmsysctrl3 (ccms001accid varchar(20), ccms002 varchar(10), ccms003 varchar(20), ccms005 numeric, ccms006 date, ccms007 varchar(100),
    ccms014 varchar(1), ccms017 varchar(10), ccms021 varchar(10), ccms036 varchar(1), branchcode varchar(20));
CREATE TABLE tscripsegment (tsg_seg_cd varchar(10), tsg_comm_seg varchar(1), tsg_comp_cd numeric, tsg_cate_cd varchar(10), ccmexsg007 varchar(1), ccmexsg014 varchar(1));
CREATE TABLE tnssctrl (ccompanyname varchar(100), asminute_yn varchar(1), aminute_pricerange varchar(20), ncmpcrisiliclosed numeric, cactivestatus varchar(2));
CREATE TABLE tnseiscrip (ccisin varchar(12), ncmprestrictedcat numeric, ccategory varchar(20), ncmpcrisiliclosed numeric, ncmpcode numeric, ccategorycode varchar(10));
CREATE TABLE tnsepoatrnmrg (repoaccid1 numeric, ncmpcrisiliclosed numeric);
CREATE TABLE tnsepoatrn (repoaccid1 numeric, npoafincode numeric, dpoadate date, ncmpcrisiliclosed numeric, npoaqty numeric, npoasno numeric, npoappo numeric);
CREATE TABLE api_isinscripmap (ccmp001isin varchar(12), ccmp002entdate date, cscripcode varchar(20), npmptypecode numeric);
CREATE TABLE api_poarunhouserate (npovrh2048shrrate numeric, npovrh0102cmpcode numeric, dpovrh2030distrategrate date);
CREATE TABLE csmsyscode (ccmsyscode varchar(50), ccmstablename varchar(30), ccmscolumnname varchar(30), ccmstablecode varchar(10));
CREATE TABLE startrekinstruments (ccmp001isin varchar(12), category_of_instrument varchar(10), ncmpcrisiliclosed numeric);
CREATE TABLE spmslogs (cprocess_code numeric);

-- jvforreversalfinance, jvforblockfinance (series serials; the series master is seriesmst)
CREATE TABLE vm$to_instruction_trailer (origin varchar(20), instruction_number varchar(20), instruction_origin varchar(20), origin_tag varchar(10),
    firm_number varchar(10), financial_year numeric, call_expiry varchar(10), applicant_code varchar(20), counterparty_code varchar(20),
    warehouse_code varchar(20), grn_number varchar(20), grn_number2 varchar(20), to_number_code varchar(20), target_warehouse_code varchar(20),
    quantity numeric, value numeric, sequence_number numeric, narrations numeric);
CREATE TABLE adjust_near_series (firm_number varchar(4), financial_year varchar(9), code varchar(10), sub_code varchar(10), serial_number numeric);

-- poaofftobeninstruction
CREATE TABLE instrmaster (firmnumber varchar(10), stdcode varchar(3), campi varchar(20), campo5 varchar(20), benformname varchar(100), campl varchar(20),
    campp numeric, dpid varchar(16), dpcode varchar(16), warrantno varchar(20), campu varchar(20), campq numeric, campr numeric, campv numeric,
    campk varchar(20), campo varchar(400), securdesc varchar(100), bencode varchar(20), benid varchar(16), benaccno varchar(16), cdslsecu varchar(10),
    clientid varchar(20), campa varchar(20), campb timestamp(0), exchange varchar(10), schemecode varchar(20), depository varchar(10),
    branchid varchar(20), subbrokercode varchar(20), subfamilyid varchar(20), dealercode varchar(20), brokercode varchar(20),
    teamleaderid varchar(20), introducerid varchar(20), relationshipmanagerid varchar(20));
CREATE TABLE clmaster (firmnumber varchar(10), clientid varchar(20), dpid varchar(16));
CREATE TABLE dpmaster (firmnumber varchar(10), dpid varchar(16));
CREATE TABLE famaster (firmnumber varchar(10), familyid varchar(20));
CREATE TABLE ldparameterrange (firmnumber varchar(10), cfinancialyear varchar(9), cparmcode varchar(10), coptionvalue varchar(10));

-- poatonbfcinstruction
CREATE TABLE primaryholdermaster (firmno numeric, dpcbirefno varchar(20), balance numeric, minbal numeric, settlementstatus varchar(2),
    insttype varchar(10), stopdebit numeric, active numeric, approvedscrips varchar(10), approvedscrips_closing_dt date);

-- poatonbfcUpdation
CREATE TABLE secbal (slipno varchar(20), scripcode varchar(20), benclid varchar(20), bencmbcode varchar(20));
CREATE TABLE receipt (slipno varchar(20), scripcode varchar(20), pbenclid varchar(20), pbencmbcode varchar(20));
CREATE TABLE principal (toino numeric, toqty numeric, compcode varchar(20), slipno varchar(20), todate date, filname varchar(10), cltid varchar(20),
    lupdate timestamp(0), luserid varchar(20), cmbpid varchar(20), segment varchar(20), scripcode varchar(20));
CREATE TABLE poaprchged_file (compcode varchar(20), exchange varchar(10), booktype varchar(10), vallan numeric, curbalqty numeric, currtoqty numeric,
    transdate date, slipno varchar(20), batchno varchar(20), nsdlintgnumbr varchar(20), trqty numeric, isin varchar(12), scripcode varchar(20),
    cltid varchar(20), cmbpid varchar(20), performtransferflag varchar(5), bdate date, idtype varchar(10), bsclid varchar(10), ismapped numeric,
    purpose varchar(10), reasoncode varchar(10), lupdate timestamp(0), luserid varchar(20));
CREATE TABLE obl_trans (compcode varchar(20), exchangecode varchar(10), booktype varchar(10), vallan numeric, toqty numeric, prevtoqty numeric,
    statementdate date, transdate date, slipno varchar(20), batchno varchar(20), nseqno varchar(20), tno numeric, scripcode varchar(20),
    scripshortname varchar(20), cltid varchar(20), cmbpid varchar(20), particularsofslipno varchar(20), dpcode varchar(10), partdpid varchar(10),
    poacode numeric, poaflag varchar(5), transtype varchar(10), transqty numeric, luserid varchar(20), lupdate timestamp(0));

-- UpdatePoatoMarginPledge
CREATE TABLE product_settings (firmnumber varchar(10), product_category varchar(4), week_off varchar(10), pledge_confirm_cutoff_h numeric, pledge_confirm_cutoff_m numeric);
CREATE TABLE pr_pledge_xhdr (pledgeid numeric, firmnumber varchar(10), pledgeclientcode varchar(20), pledgeisin varchar(12), pledgescripname varchar(100),
    pledgedate date, executiondate date, curelateschemehaircut numeric, nonvardays numeric, pledgetype varchar(1), exchange varchar(1),
    bo_confirm varchar(1), expireddate date, entrydoneat varchar(20), entrydoneby varchar(20), ip varchar(40), pledgerequestmedia varchar(1));
CREATE TABLE pr_pledge_xdtl (pledgeid numeric, pledgeclientcode varchar(20), pledgeisin varchar(12), pledgescripname varchar(100), pledgeqty numeric,
    bo_confirm varchar(1), lastupdated date, dpid varchar(16), firmnumber varchar(10), pledgee_dpcode varchar(16), pledgee_dpid varchar(16));
CREATE TABLE pr_pobligation_xdtl (poblid numeric, firmnumber varchar(10), clientcode varchar(20), isin varchar(12), pledgescripname varchar(100),
    qty numeric, qty_bal numeric, isstype varchar(1), dpid varchar(16), exe_date date, lastupdated date);
CREATE SEQUENCE pn_poblid;

-- Poatobenexport (the General DP Book is rscorporation.sfs_exchangebook)
CREATE TABLE fw2_gencertbook (instructno numeric(10), lastdot numeric(10), receipt_pctexchangecode numeric(5), receipt_pctyear varchar(9),
    lastpocket varchar(16), type char(1), stock_code char(1));

-- PoatoMarginPledge
CREATE SCHEMA cdslhold;
CREATE SCHEMA boduser;
CREATE TABLE cdslhold.multimargin (cmcode varchar(10), totalno numeric, ben_type varchar(2), login_cl_type varchar(20), acno varchar(20), cl_id varchar(20),
    scrip_cd varchar(20), series varchar(2), balance_qty numeric, mtom numeric, margin numeric, perent varchar(16), perchild varchar(16));
CREATE TABLE boduser.benmst (cmcode varchar(10), totalno numeric, trtype varchar(2));
CREATE TABLE instmast (scrip_cd varchar(20), series varchar(2), rto_margin varchar(1), product varchar(10), sg_code varchar(10), exchcode varchar(10),
    secu_type varchar(10), login_cl_type varchar(20), settlement varchar(20), action_type varchar(10));
CREATE TABLE rmsmain (cmcode varchar(10), cl_id varchar(20), scrip_cd varchar(20), series varchar(2), exchcode varchar(1), product varchar(10), qty numeric,
    category_ind varchar(1), mobile_no varchar(16), stktype varchar(1));
CREATE TABLE cdslhold.ben_ac_dtls (demat_date varchar(10), demat_reason varchar(10), cmcode varchar(10), dp_id varchar(16), drf_no varchar(16),
    scrip_cd varchar(20), balqty numeric);
CREATE TABLE cdslhold.userdef_mst (login_name varchar(20), cmcode varchar(10), head_broker numeric);
CREATE TABLE mampledge (free_qty numeric, new_qty numeric, batch_no numeric, scrip_cd varchar(20), dp_id varchar(16), clisubac varchar(16));
CREATE TABLE tmp_pledge_stk_excp (cono varchar(10), dp_id varchar(16), drf_no varchar(16), scrip_cd varchar(20), tot_qty numeric);
CREATE TABLE pledge_freebnft (pdd_no varchar(10), cmcode varchar(10), dp_id varchar(16), cl_acc varchar(16), action_typ varchar(2), cl_type varchar(2),
    scrip_cd varchar(20), quantity numeric, remark varchar(50), dep_acc_no varchar(16));

-- poatobeninstruction
CREATE TABLE tbinstruction (threetoseven varchar(4), seven varchar(12), eight varchar(12), nine varchar(100), nameofshareholdernotmasked varchar(100),
    nineteen varchar(20), sixteen varchar(16), seventeen varchar(16), hodpid varchar(8), hoclientid varchar(8), hosettdate date, apdpid varchar(16),
    apclientid varchar(20), hosettid varchar(20), exchange varchar(10), currency varchar(10), dummy varchar(10),
    dummy1 varchar(10), dummy2 varchar(10), dummy3 varchar(10), dummy4 varchar(10), dummy5 varchar(10), dummy6 varchar(10), dummy7 varchar(10),
    dummy8 varchar(10), dummy9 varchar(10), dummy10 varchar(10), dummy11 varchar(10), dummy12 varchar(10), dummy13 varchar(10), dummy14 varchar(10),
    dummy15 varchar(10), dummy16 varchar(10), dummy17 varchar(10), dummy18 varchar(10), dummy19 varchar(10), dummy20 varchar(10), dummy21 varchar(10),
    dummy22 varchar(10), dummy23 varchar(10), dummy24 varchar(10), dummy25 varchar(10), dummy26 varchar(10), dummy27 varchar(10),
    search varchar(20), securited varchar(10), serviceid varchar(10), branchcode varchar(3), branch varchar(10), shareholderdescendingorder varchar(10),
    dateandtimestamp date, shareholderadd1 varchar(50), shareholderadd2 varchar(50), shareholderadd3 varchar(50), shareholderadd4 varchar(50),
    shareholderadd5 varchar(50), shareholderpin varchar(10), shareholderexpusername varchar(50), nametypecode1 varchar(50), nametypecode5 varchar(50),
    offmktsales numeric, offmktbuy numeric, cdslrefnumber varchar(20), scripname varchar(100), shareholdercategory varchar(20), a3 varchar(10),
    a5 varchar(10), a8 varchar(10), a11d4 varchar(4), a17 varchar(10), acctcode varchar(20), boiaddate16 varchar(20), dppcode varchar(20),
    rowit varchar(20), peakhigh numeric, balrpt numeric, productcode varchar(20), cfiid varchar(10), benaccntnumber varchar(20), balshare numeric,
    custodianshortname varchar(20), panupdate varchar(10), can varchar(20), activecode varchar(200));
CREATE TABLE temp_poainstruction (isin varchar(12), benaccountnumber varchar(16), backofficeid varchar(20), hodpid varchar(8), hoclientid varchar(8), balshare numeric);
CREATE TABLE tbaccounts (acctcode varchar(20), nametypecode1 varchar(50), nametypecode2 varchar(50), mapallowed varchar(1), mftabranch1 varchar(20),
    backofficeid varchar(20), firmnumber varchar(10), exchange varchar(10));
CREATE TABLE tbilliquidscrips (isin varchar(12), executiondate date, approved numeric);
CREATE TABLE tbscripmaster (isin varchar(12), approved numeric, period varchar(10));
CREATE TABLE tbscripdetails (isin varchar(12), fourteen varchar(10), financialyear varchar(9), period varchar(10), fifteenf date);
CREATE TABLE tbdepositorycodes (activecode numeric, startdate date, enddate date, a18 varchar(10), financialyear varchar(9));

-- Poastocksreco
CREATE SCHEMA asyst;
CREATE TABLE holding_parent (branch_id varchar(10), firm_number varchar(10), custacc_id varchar(20), isin_seccode varchar(12), family_code varchar(20),
    subfamily_code varchar(20), fint_family_parent varchar(20), fir1_family_parent varchar(20), fir2_family_parent varchar(20),
    fir3_family_parent varchar(20), fir4_family_parent varchar(20), nominal_principal numeric, market_price numeric, streamdate_from date,
    streamdate_to date, opening_date date, closing_date date, expiring_date date, open_quantity numeric, booked_amount numeric, average_cost numeric,
    market_value numeric, hold_id numeric, closing_id numeric, closing_quantity numeric, closing_price numeric, closing_total_cost numeric,
    profit_amount numeric, commission_amount numeric, exchangerate numeric, expiring_price numeric, amount_quantity numeric, net_market_rate numeric,
    net_market_value numeric, average_move_cost numeric, in_dialog numeric, indialog_id numeric, bookedcost_amount numeric, fairvalue_rate numeric,
    fairvalue_amount numeric, estimated_interest_amount numeric, dataver numeric, fund_id varchar(20), hold_cur_code varchar(3),
    closing_cur_code varchar(3), profitsecurity_number varchar(20), commissionsecurity_number varchar(20), securityin_number varchar(20),
    securityout_number varchar(20), errordescription varchar(200), info4 varchar(50), info5 varchar(50), info6 varchar(50), info7 varchar(50),
    info8 varchar(50), info9 varchar(50), info10 varchar(50));
CREATE TABLE custaccc (custacc_id varchar(20), firm_number varchar(10), start_date date, end_date date);
CREATE TABLE custacc (custacc_id varchar(20));
CREATE TABLE asyst.res_instruments (isin_seccode varchar(12), class_id numeric, class_code varchar(10), coupon_type varchar(1), currency_index varchar(10),
    country_index varchar(10), class_type varchar(10), product_class varchar(10), subclass_type varchar(10), underlying_class_type varchar(10),
    mortgage_type numeric, coupon_rate numeric, stairstep_type numeric, warning_level numeric);
CREATE TABLE asyst.res_classification (class_id numeric);
CREATE TABLE asyst.subfamily_inst (isin_seccode varchar(12), subfamily_code varchar(20), percent_alloc1 numeric, percent_alloc2 numeric);
CREATE TABLE asyst.family_subfamily_definition_angle (firm_number varchar(10), family_code varchar(20), subfamily_code varchar(20), bond_category varchar(10),
    dividend_or_coupon varchar(1), currency_index varchar(50), country_index varchar(50), class_type varchar(50), product_class varchar(50),
    subclass_type varchar(50), underlying_class_type varchar(50), low_coupon_rate numeric, warning_level numeric, percent_alloc numeric);
CREATE TABLE asyst.family_definition_angle (firm_number varchar(10), family_code varchar(20));
CREATE TABLE asyst.branchinfo (firm_number varchar(10), branch_id varchar(10), branch_code varchar(10), parent_branch_code varchar(10), branch_active varchar(1));
CREATE TABLE asyst.admaccess (firm_number varchar(10), user_id varchar(20), angle_access varchar(200), family_access varchar(200), dealer_access varchar(200),
    teamleader_access varchar(200), introducer_access varchar(200), relationship_access varchar(200));

-- Poabenformula
CREATE TABLE poa_clientmaster (firm_no varchar(10), partycode varchar(20), branch_cd varchar(10), family_cd varchar(20), sub_family_cd varchar(20),
    dealer varchar(20), fo_dealer varchar(20), team_leader varchar(20), introducer varchar(20), relationship_officer varchar(20), poa_date date,
    active numeric(1), sebi_mtf numeric(1));
CREATE TABLE poa_ledger (firm_no varchar(10), partycode varchar(20), branch_cd varchar(10), voucher_type varchar(10), voucher_date date, value_date date,
    amount numeric, cleared numeric(1), transfer_mode numeric(1), fin_year numeric);
CREATE TABLE poa_margin (firm_no varchar(10), partycode varchar(20), margin_type varchar(10), margin_date date, margin_amount numeric);
CREATE TABLE poa_holding (firm_no varchar(10), partycode varchar(20), holding_value numeric, fo_balance numeric);

-- NbfcPoatomarketinstruction
CREATE TABLE sett_party (party_code varchar(20), name varchar(100), firmnumber varchar(10), dpid varchar(16), active varchar(1), trade_date date,
    telno varchar(20), poa varchar(1), lasclient varchar(1), branch varchar(10), branch_cd varchar(10), family varchar(20), subfamily varchar(20),
    dealer varchar(20), currentdealer varchar(20), teamleader varchar(20), introducer varchar(20), relationship varchar(20), acno varchar(16),
    panno varchar(10), aaccno varchar(20));
CREATE TABLE sett_mast (tran_cat varchar(10), billrefno varchar(20), slipprefix varchar(10), slipno varchar(20), party_code varchar(20),
    firmnumber varchar(10), tradebustype varchar(1), sec_type varchar(1), finyear varchar(9), settno varchar(10));
CREATE TABLE sett_trn (slipprefix varchar(10), slipno varchar(20), party_code varchar(20), trdqty numeric, trdrate numeric, isin_code varchar(12));
CREATE TABLE sett_isin (isin_code varchar(12), name varchar(100));
CREATE TABLE sett_settlement (settno varchar(10));
CREATE TABLE sett_poa (party_code varchar(20), firmnumber varchar(10), status varchar(1));
CREATE TABLE typemaster (productid numeric, firmnumber varchar(10), finyear varchar(9));
