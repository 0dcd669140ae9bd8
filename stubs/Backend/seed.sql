insert into t_des (id, name, code, postcode_expression, phone_expression, status, region, alias, create_user, create_date) values
  (1, '美国', 'US', '^\d{5}$', '^\d{10}$', 1, '北美', 'USA', 'admin', '2026-01-05 10:00:00'),
  (2, '英国', 'GB', '^[A-Z0-9 ]{5,8}$', '^\d{11}$', 1, '欧洲', null, 'admin', '2026-01-05 10:00:00'),
  (3, '德国', 'DE', '^\d{5}$', '^\d{11}$', 1, '欧洲', 'DEU', 'admin', '2026-01-05 10:00:00'),
  (4, '澳大利亚', 'AU', '^\d{4}$', '^\d{9}$', 1, '大洋洲', null, 'admin', '2026-01-05 10:00:00'),
  (5, '加拿大', 'CA', '^[A-Z]\d[A-Z] ?\d[A-Z]\d$', '^\d{10}$', 0, '北美', null, 'admin', '2026-01-05 10:00:00');
insert into t_des_postcode (des_id, postcode, type) values (1, '10001', 1), (1, '99501', 2), (3, '10115', 1);
insert into t_des_alias (des_id, alias) values (1, 'USA'), (1, 'America'), (3, 'DEU'), (2, 'UK'), (2, 'Britain');
insert into t_price (id, name, type, customs_fee, fuel_fee, pick_fee, ship_fee, pack_fee, check_fee, other_fee, create_user, create_date) values
  (1, '标准快递', 1, 10, 0.15, 5, 0, 0, 0, 2, 'admin', '2026-01-06 09:00:00'),
  (2, '经济小包', 1, 0, 0, 0, 0, 1.5, 0, 0, 'admin', '2026-01-06 09:00:00'),
  (3, '内部成本', 2, 0, 0, 0, 0, 0, 0, 0, 'admin', '2026-01-06 09:00:00');
insert into t_area (price_id, area_id, name, status, charged_mark, estimated_time, weight_limit, length_limit, volume_limit, description, discount, volumetric_method) values
  (1, 1, '美国', 1, '0', '5-7天', 30, 120, 0.5, '', 0.9, 5000),
  (1, 2, '英国', 1, '0', '4-6天', 30, 120, 0.5, '', 0, 6000),
  (1, 2, '德国', 1, '1', '4-6天', 30, 120, 0.5, '', 0, 6000),
  (2, 1, '澳大利亚', 1, '0', '8-12天', 2, 60, 0.1, '', null, null);
insert into t_price_item (price_id, area_id, cargo_type, begin_weight, end_weight, price, price_type, unit_weight, unit_price, modify_user, modify_date) values
  (1, 1, 1, 0, 0.5, 50, 0, 0, 0, 'admin', '2026-01-07 09:00:00'),
  (1, 1, 1, 0.5, 10, 40, 2, 0.5, 15, 'admin', '2026-01-08 09:00:00'),
  (1, 1, 1, 10, 20, 30, 1, 0, 0, 'admin', '2026-01-09 09:00:00'),
  (1, 1, 1, 20, 100, 0, 3, 1, 25, 'admin', '2026-01-10 09:00:00'),
  (1, 1, 0, 0, 2, 35, 0, 0, 0, 'admin', '2026-01-07 09:00:00'),
  (1, 2, 1, 0, 10, 60, 1, 0, 0, 'admin', '2026-01-07 09:00:00'),
  (2, 1, 1, 0, 2, 20, 2, 0.1, 3, 'admin', '2026-01-07 09:00:00');
